/*
 * Fills a UI table with the enemies of the long-pressed sector, one row per enemy showing its name
 * and CR. It listens on the sandbox dispatcher: a long select rebuilds the rows, and zoom-in start
 * or zoom-out start plays the alpha and position tweens forward or back, so the panel arrives with
 * the zoom and leaves with it.
 */
using UnityEngine;

public class ZoneWarSandboxEnemyList : MonoBehaviour
{
    TweenAlpha m_tweenAlpha;
    TweenPosition m_tweenPosition;
    UITable m_table;

    // Use this for initialization
    void Start()
    {
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart += OnCameraZoomInStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutStart += OnCameraZoomOutStart;
        ZoneWarSandboxDispatcher.Instance.OnSectorLongSelected += OnSectorLongSelected;

        m_tweenAlpha = GetComponentInChildren<TweenAlpha>();
        // Disabled so the tween stays idle until PlayForward or PlayReverse starts it.
        m_tweenAlpha.enabled = false;

        m_tweenPosition = GetComponentInChildren<TweenPosition>();
        m_tweenPosition.enabled = false;

        m_table = GetComponentInChildren<UITable>();
    }

    void OnDestroy()
    {
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart -= OnCameraZoomInStart;
        ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutStart -= OnCameraZoomOutStart;
        ZoneWarSandboxDispatcher.Instance.OnSectorLongSelected -= OnSectorLongSelected;
    }

    private void OnSectorLongSelected(int sectorID)
    {
        // int.MinValue is the reset signal from the manager's background click; the old rows stay
        // while the panel tweens out.
        if (sectorID == int.MinValue)
        {
            return;
        }

        // Old rows are removed first, so repeated long presses never stack entries.
        if (m_table.transform.childCount > 0)
        {
            NGUITools.DestroyChildren(m_table.transform);
        }

        // GetSectorFromID returns null for an unregistered id, so this relies on sectors raising
        // only their own ids.
        ZoneWarSandboxSector sector = ZoneWarSandboxManager.GetSectorFromID(sectorID);

        foreach(var enemy in sector.EnemyList)
        {
            var listEntryObj = Instantiate(utils.TemplateCache.getTemplate("ZoneWar/UIPrefabs/EnemyPlayerListEntry")) as GameObject;
            listEntryObj.transform.parent = m_table.transform;
            listEntryObj.transform.localPosition = Vector3.zero;
            listEntryObj.transform.localScale = Vector3.one;

            Transform playerText = utils.UnityUtils.getTransform(listEntryObj, "LabelPlayer");
            playerText.GetComponent<UILabel>().text = enemy.EnemyName;

            Transform playerCRText = utils.UnityUtils.getTransform(listEntryObj, "LabelPlayerCR");
            playerCRText.GetComponent<UILabel>().text = enemy.CR.ToString();
        }

        m_table.Reposition();
    }

    private void OnCameraZoomOutStart()
    {
        m_tweenAlpha.PlayReverse();
        m_tweenPosition.PlayReverse();
    }

    private void OnCameraZoomInStart()
    {
        m_tweenAlpha.PlayForward();
        m_tweenPosition.PlayForward();
    }
}
