/*
 * Hides the "Label FPS" object when built; update and dispose do nothing.
 */
using UI;

using UnityEngine;

using utils;

namespace UI {
  public class FPSUI {
    public FPSUI() {
      GameObject fpsLabel = GameObject.Find ("Label FPS");
      fpsLabel.SetActive(false);
    }

    public void update(float timeDelta) {
    }

    public void dispose() {
    }
  }
}
