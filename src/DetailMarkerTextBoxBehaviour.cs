using UnityEngine;
using utils;

public class DetailMarkerTextBoxBehaviour : DetailMarkerBehaviour 
{
	// Body label properties.
	public string BodyText;

    // Label
    private UILabel m_labelBody;
    private Transform m_labelBodyAnchor;

	protected override void Init()
    {
		base.Init();

        // Create Label
        GameObject templateLabelBody = TemplateCache.getTemplate("Meta2/Prefabs/SchematicBodyA");
        // Unlike the header, the body is instantiated from a cached template, and OnDestroy must
        // destroy it separately.
        m_labelBody = (Instantiate(templateLabelBody) as GameObject).GetComponent<UILabel>();
        m_labelBody.multiLine = true;

        m_labelBodyAnchor = UnityUtils.getTransform(gameObject, "LabelBodyAnchor");
	}

    public override void SetFade(float fadeValue)
    {
        base.SetFade(fadeValue);

        if (m_labelBody != null)
        {
            m_labelBody.alpha = m_alpha;
            m_labelBody.gameObject.SetActive((m_alpha > 0 ));
        }
    }

	protected override void UpdateLabels()
	{
		// Body text comes from the feed transform when one is set; both label positions are updated
		// on every call, with no throttle; the base header logic is not run.
		if (TransformFeed)
		{
			switch (LabelType)
			{
				case ELabelType.RotationX:
					m_labelBody.text = TransformFeed.localRotation.x + "";
					break;
				
				case ELabelType.RotationY:
					m_labelBody.text = TransformFeed.localRotation.y + "";
					break;
				
				case ELabelType.RotationZ:
					m_labelBody.text = TransformFeed.localRotation.z + "";
					break;
				
				default:
					m_labelBody.text = BodyText;
					break;
			}

		}
		else
		{
			m_labelBody.text = BodyText;
		}

		UpdateLabel(m_labelHeader, m_labelHeaderAnchor);
		UpdateLabel(m_labelBody, m_labelBodyAnchor);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

        if (m_labelBody != null)
        {
            Destroy(m_labelBody.gameObject);
        }
	}
}
