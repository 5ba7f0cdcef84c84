/*
 * A HomePlayer whose inbox update override does nothing for any location.
 */
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using world.ui;

namespace world
{
	public class ReplayPlayer : HomePlayer
	{
		
		public ReplayPlayer() : base()
		{
		}

        protected override void updateFromInbox(UserSerialization.ELocation location)
        {
        }
	}
}
