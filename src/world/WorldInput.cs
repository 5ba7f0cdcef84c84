using UnityEngine;

namespace world
{
    // Turns the pointer over the 3D world into gesture events for the ground layers: a press
    // starts, a held pointer that moves moves, a release ends. A press that lands on the UI is not
    // the world's, and a UI object taking the pointer mid-gesture cancels it.
    public class WorldInput
    {
        public delegate void onInput(Vector3 pos);

        public static WorldInput instance = null;

        public onInput OnStart;
        public onInput OnMove;
        public onInput OnEnd;
        public onInput OnCancel;

        private bool m_pressed = false;
        private Vector3 m_lastPos;

        public static void Init()
        {
            instance = new WorldInput();
        }

        public static void Dispose()
        {
            instance = null;
        }

        public void update(float time)
        {
            Vector3 pos = Input.mousePosition;
            bool down = Input.GetMouseButton(0);

            if (!m_pressed)
            {
                if (down && UICamera.hoveredObject == null)
                {
                    m_pressed = true;
                    m_lastPos = pos;
                    if (OnStart != null) OnStart(pos);
                }
                return;
            }

            if (down && UICamera.hoveredObject != null)
            {
                m_pressed = false;
                if (OnCancel != null) OnCancel(pos);
            }
            else if (down)
            {
                if (pos != m_lastPos)
                {
                    m_lastPos = pos;
                    if (OnMove != null) OnMove(pos);
                }
            }
            else
            {
                m_pressed = false;
                if (OnEnd != null) OnEnd(pos);
            }
        }
    }
}
