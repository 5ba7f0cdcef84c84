/*
 * Keeps a static singleton of tutorial hint bubbles during combat, driven through Init, Update and
 * Dispose. add either shows a hint at once or queues it as a PendingHint, which is promoted when
 * its delay runs out while the HUD is visible. A queued hint is dropped when an ability is used,
 * if its template asks for that. Each shown hint owns one button from a UITable. Clicking the
 * button, or auto-showing the hint, runs execute. execute places a Bubble and pushes a tutorial
 * layer that pans to it or shows it. update also drops hints whose target object has been
 * destroyed.
 */
using combat;
using utils;
using settings;
using System.Collections.Generic;
using UnityEngine;
using world;
using world.ui.bubble;
using world.tutorial;
using tutorial;
using iTween = iTween_3_2_0_NoValidate.iTween;

namespace combat {
  public class Hints {
    // Singleton
    public static Hints Instance = null;
    public static void Init() {
      Instance = new Hints();
    }
    public static void Dispose() {
      Instance.dispose();
      Instance = null;
    }
    public static void Update(float time) {
      Instance.update(time);
    }

    /// <summary>
    /// TargetValid records that a target was given. valid() then fails once that object is
    /// destroyed, which Unity's null comparison reports.
    /// </summary>
    class Hint {
      public BubbleTemplate Template;
      public GameObject Button;
      public GameObject TargetObject;
      public Bubble Bubble;
      public bool TargetValid;
      private Vector3 m_offset;
      private bool m_clicked;
      public Hint(Vector3 offset) {
        this.m_offset = offset;
        this.m_clicked = false;
        TargetValid = false;
      }
      /// <summary>
      /// Returns the live target's position when there is a target, else the stored offset. execute
      /// adds the result to the base position.
      /// </summary>
      public Vector3 Offset() {
        if (TargetObject != null) {
          return TargetObject.transform.position;
        }
        return m_offset;
      }
      /// <summary>
      /// Runs execute only once, however many clicks arrive.
      /// </summary>
      public void onClicked() {
        if (!m_clicked) {
          m_clicked = true;
          Instance.execute(this);
        }
      }
      public bool valid() {
        if (TargetValid && TargetObject == null) {
          return false;
        }
        return true;
      }
    }
    /// <summary>
    /// Subscribes to OnAbilityUsed only for CloseOnAbilityUsed templates, and dispose unsubscribes.
    /// Nulling Template makes a second dispose do nothing.
    /// </summary>
    class PendingHint {
      public BubbleTemplate Template;
      public GameObject Target;
      public Vector3 Offset;
      public float Timeout;
      public bool Dispose;
      public PendingHint(BubbleTemplate template) {
        this.Template = template;
        this.Dispose = false;
        if (template.CloseOnAbilityUsed) {
          TutorialManager.OnAbilityUsed += onAbilityUsed;
        }
      }
      public void dispose() {
        if (this.Template != null) {
          if (this.Template.CloseOnAbilityUsed) {
            TutorialManager.OnAbilityUsed -= onAbilityUsed;
          }
          this.Template = null;
        }
      }
      private void onAbilityUsed(object data1, object data2, object data3, object data4) {
        Dispose = true;
      }
    }

    private List<Hint> m_hints;
    private List<PendingHint> m_pendingHints;
    private GameObject m_object;
    private UITable m_table;
    
    Hints() {
      m_object = GameObject.Find("Tips");
      m_hints = new List<Hint>();
      m_pendingHints = new List<PendingHint>();
      // The root stays hidden until addHint shows a hint.
      m_object.SetActive(false);
      Transform table = UnityUtils.getTransform(m_object, "Table");
      m_table = table.GetComponent<UITable>();
    }

    public void show(bool active) {
      if (m_table != null) {
        m_table.gameObject.SetActive(active);
        if (active) {
          m_table.Reposition();
        }
      }
    }
    public void updateVisibility() {
      m_object.SetActive(m_hints.Count > 0);
    }
    void dispose() {
      foreach (PendingHint hint in m_pendingHints) {
        hint.dispose();
      }
      m_pendingHints.Clear();
      m_hints.Clear();
      m_object = null;
      m_hints = null;
      m_pendingHints = null;
      m_table = null;
    }
    /// <summary>
    /// Each loop breaks right after removing from the list it is walking, because changing a List
    /// ends its enumerator. At most one pending hint and one stale hint leave per frame. Pending
    /// hints after the removed one skip their countdown that frame.
    /// </summary>
    void update(float time) {
      foreach (PendingHint pendingHint in m_pendingHints) {
        if (pendingHint.Dispose) {
          m_pendingHints.Remove(pendingHint);
          pendingHint.dispose();
          break;
        }
        pendingHint.Timeout -= time;
        // A due hint waits until the HUD is active.
        if (pendingHint.Timeout <= 0 && NGUIUtils.HUD.activeSelf) {
          m_pendingHints.Remove(pendingHint);
          addHint(pendingHint.Template, pendingHint.Offset, pendingHint.Target);
          pendingHint.dispose();
          break;
        }
      }

      foreach (Hint hint in m_hints) {
        if (!hint.valid()) {
          // Our target no longer exists.
          this.remove(hint.Template);
          break;
        }
      }
    }

    public void add(BubbleTemplate template) {
      add(template, Vector3.zero, null);
    }
    public void add(BubbleTemplate template, Vector3 offset, GameObject target) {
      // Queues the hint when it has a delay, or when it must wait for a hidden HUD. In the second
      // case with Delay 0, the timeout is 0, so the hint appears on the first update with the HUD
      // active.
      if (template.Delay != 0 || (template.DelayWhenHidden && !NGUIUtils.HUD.activeSelf)) {
        PendingHint pending = new PendingHint(template);
        pending.Offset = offset;
        pending.Timeout = template.Delay;
        pending.Target = target;
        m_pendingHints.Add(pending);
      }
      else {
        addHint(template, offset, target);
      }
    }
    void addHint(BubbleTemplate template, Vector3 offset, GameObject target) {
      // Replays never show hints.
      if (CombatState.Mode == CombatState.EMode.Replay) {
        return;
      }
      GameObject button;
      int childCount = m_table.transform.childCount;
      
      // Button slots are cloned from the first table child as needed. The newest hint takes the
      // last child not owned by another hint.
      if (m_hints.Count + 1 > childCount) {
        // Example: with two hints and two children, one more child is cloned, so the new hint has
        // a free slot.
        UnityUtils.copy(m_table.transform.GetChild(0).gameObject);
      }
      button = null;
      for (int i = m_table.transform.childCount - 1; i >= 0 && button == null; i--) {
        GameObject child = m_table.transform.GetChild(i).gameObject;
        if (!m_hints.Exists(h => h.Button == child)) {
          button = child;
        }
      }
      // Auto-show hints keep their button hidden and execute immediately; the others wait for a
      // click on the visible button.
      button.SetActive(!template.AutoShow);
      Hint hint = new Hint(offset);
      hint.Template = template;
      hint.Button = button;
      hint.TargetObject = target;
      hint.TargetValid = hint.TargetObject != null;
      this.m_hints.Add(hint);
      if (hint.Template.AutoShow) {
        // Sends EnableCombatInput with Active false and then with Active true, then stops the
        // camera, before auto-executing the hint.
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("Active", false);
        new EnableCombatInput(data).init();
        data["Active"] = true;
        new EnableCombatInput(data).init();
        WorldCamera.instance.stop();
        hint.onClicked();
      }
      else {
        NGUIUtils.setClick(hint.Button, hint.onClicked, true);
      }
      m_table.Reposition();
      this.m_object.SetActive(true);
    }
    public void remove(BubbleTemplate template) {
      Hint hint = this.getHint(template);
      if (hint != null) {
        // Hiding the button and dropping the hint frees that slot: addHint decides ownership only
        // from m_hints.
        hint.Button.SetActive(false);
        this.m_table.Reposition();
        this.m_hints.Remove(hint);
        if (this.m_hints.Count == 0) {
          this.m_object.SetActive(false);
        }
      }
    }
    /// <summary>
    /// Counts queued hints too.
    /// </summary>
    public bool isActive(BubbleTemplate template) {
      return this.getHint(template) != null || this.getPendingHint(template) != null;
    }
    private Hint getHint(BubbleTemplate template) {
      foreach (var hint in this.m_hints) {
        if (hint.Template == template) {
          return hint;
        }
      }
      return null;
    }
    private PendingHint getPendingHint(BubbleTemplate template) {
      foreach (var hint in this.m_pendingHints) {
        if (hint.Template == template) {
          return hint;
        }
      }
      return null;
    }
    /// <summary>
    /// Picks the base position in order. The first player mech comes first, for mech-health or
    /// combat-started templates. Next is the camera, for auto-show; then DisplayPosition, when it
    /// is not zero; then Position. The hint's offset or target position is added to it.
    /// </summary>
    private void execute(Hint hint) {
      Vector3 target;
      if (hint.Template.MechHealth != 0 || hint.Template.CombatStarted) {
        // It's preferred to use the tracking object for this, but in this case we can just use the player's mech position
        GameObject playerMech = Engine.ObjectManager.instance.PlayerMechs[0];
        target = playerMech.transform.position;
      }
      else if (hint.Template.AutoShow) {
        target = WorldCamera.instance.Position;
      }
      else if (hint.Template.DisplayPosition != Vector3.zero) {
        target = hint.Template.DisplayPosition;
      }
      else {
        target = hint.Template.Position;
      }
      target += hint.Offset();
      hint.Bubble = new Bubble(target, hint.Template);
      if (UI.UIDispatcher.Instance.OnHaltPanning != null) {
        UI.UIDispatcher.Instance.OnHaltPanning();
      }
      if (hint.Template.AutoShow) {
        Engine.LayerManager.Current.addLayer(new TutorialShowBubble(hint.Template.CombatStarted, hint.Template.AutoShow));
      }
      else {
        float zoom = hint.Template.getZoom();
        // The zoom pair holds the current zoom and the template's zoom. It is zero when the
        // template has no zoom.
        Vector2 zoomScalar = (zoom != 0) ? new Vector2(WorldCamera.instance.Zoom, zoom) : Vector2.zero;

        // Panning uses the ground point, so y is flattened to 0.
        target.y = 0;
        Engine.LayerManager.Current.addLayer(new world.tutorial.TutorialPanToPosition(target, zoomScalar, new world.tutorial.TutorialShowBubble(hint.Template.CombatStarted, hint.Template.AutoShow)));
      }
    }
  }
}
