/*
 * An integer 2D point with addition. The float constructor truncates toward zero, so (1.9f, -1.9f)
 * becomes (1, -1).
 */
using System.Xml.Linq;
using UnityEngine;

public class Point
{	
		
    public int X;
    public int Y;
	
	public Point (int x, int y)
	{
		X = x; 
		Y = y;
	}

	public Point (float x, float y)
	{
		X = (int)x; 
		Y = (int)y;
	}
	
	public static Point operator + (Point p1, Point p2)
	{
		return new Point(p1.X + p2.X,  p1.Y + p2.Y);
	}
	
}
