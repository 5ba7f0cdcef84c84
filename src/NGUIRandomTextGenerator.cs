using UnityEngine;
using System;
using System.Text;

public class NGUIRandomTextGenerator : MonoBehaviour 
{
	public float UpdateThreshold = 1f;

	// Number of lines to generate.
	public int NumLines = 1;

    // Number of characters to contain per line to generate.
    public int NumLineChars = 32;

	// Only the numeric set of characters to generate.
	public bool NumericOnly;

	// To animate the characters or not.
	public bool Animate;

    // For displaying a pattern of multiple charactesr, like '.' every 16 chars.
    public string RepeatPattern;
    public int RepeatNthChar;

	// Label to control on creation, if not set upon init, there will be no visual.
	public UILabel LabelRef;

	private StringBuilder m_builder;
	private float m_timer;
    private static System.Random random = new System.Random();

	private void Start()
	{
		m_builder = new StringBuilder();
        GenerateChars();
	}

	private void GenerateChars()
	{
        m_builder = new StringBuilder();	// Reset builder every frame refreshed.

        for (int line = 0; line < NumLines; ++line)
		{
            for (int index = 0; index < NumLineChars; ++index)
			{
				if (NumericOnly)
				{
					// Random.Next has an exclusive upper bound, hence the +1 so that '9' and 'Z'
					// can come up.
					m_builder.Append((char) random.Next('0', '9' + 1));
                }
				else
				{
                    m_builder.Append((char) random.Next('A', 'Z' + 1));
                }

                // With index 0 included, the pattern follows the first character of every line and
                // then every Nth one, e.g. N=16 puts it after chars 0, 16 and 32.
                if (RepeatNthChar > 0 &&
                    index % RepeatNthChar == 0)
                {
                    m_builder.Append(RepeatPattern);
                }
            }

            // Add new lines we need \n! Not just n.
            if (line < NumLines - 1)
            {
                m_builder.Append("\n");
            }
        }

		if (LabelRef != null)
		{
			LabelRef.text = m_builder.ToString();
        }
	}

    private void Update()
    {
		if (Animate )
		{
			m_timer -= Time.deltaTime;
			if ( m_timer <= 0 )
			{
				// Text regenerates every UpdateThreshold seconds; a threshold of 0 or less
				// regenerates every frame.
				m_timer = UpdateThreshold;
				GenerateChars();
			}
		}
    }
}
