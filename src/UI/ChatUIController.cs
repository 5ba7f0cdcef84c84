using UnityEngine;
using daltezo.chat;
using utils;

namespace UI
{
    // The chat window of the base: a tab for the global room and one for the alliance room, each
    // shown by a ChatConversationView. One window at a time; the base opens it when no other screen
    // is up (Create) and closes it when a screen opens (Close).
    public class ChatUIController : MonoBehaviour
    {
        // The channel selected in the chat window, as the text filter and the chat log name it;
        // the window opens on the global channel.
        public static string m_chatChannel = "global";

        private const string PREFAB = "UI/Game/Chat";
        private const int POOLED_ROWS = 12;

        private static ChatUIController s_instance = null;

        private ChatConversationView m_view;
        private EChatRoom m_roomType = EChatRoom.GLOBAL;

        public static void Create()
        {
            if (s_instance != null) return;
            GameObject go = NGUIUtils.Create(PREFAB, 1);
            s_instance = go.AddComponent<ChatUIController>();
        }

        public static void Close()
        {
            if (s_instance == null) return;
            s_instance.closeView();
            Destroy(s_instance.gameObject);
            s_instance = null;
        }

        private void Start()
        {
            ensureWidgets();
            NGUIUtils.setClick(gameObject, "Button Global", onGlobal);
            NGUIUtils.setClick(gameObject, "Button Alliance", onAlliance);
            ChatController.Instance.OnRoomStateDelegate += onRoomState;
            showRoom(m_roomType);
        }

        private void OnDestroy()
        {
            if (Engine.ProcessManager.ApplicationQuitting) return;
            ChatController.Instance.OnRoomStateDelegate -= onRoomState;
            closeView();
            if (s_instance == this) s_instance = null;
        }

        private void onGlobal()
        {
            showRoom(EChatRoom.GLOBAL);
        }

        private void onAlliance()
        {
            showRoom(EChatRoom.ALLIANCE);
        }

        // A room that was not there when the window opened (the chat connected since) is shown
        // once it is joined.
        private void onRoomState(ChatRoom room)
        {
            if (m_view == null && room.RoomType == m_roomType) showRoom(m_roomType);
        }

        private void showRoom(EChatRoom type)
        {
            ChatRoom room = ChatController.Instance.GetRoom(type);
            NGUIUtils.setEnabled(gameObject, "Button Alliance", ChatController.Instance.GetRoom(EChatRoom.ALLIANCE) != null);
            if (room == null) return;
            if (m_view != null && m_view.ChatRoom == room) return;

            closeView();
            m_roomType = type;
            m_chatChannel = type == EChatRoom.ALLIANCE ? "alliance" : "global";
            m_view = new ChatConversationView(gameObject, room, type == EChatRoom.ALLIANCE);
            m_view.IsVisible = true;
        }

        private void closeView()
        {
            if (m_view == null) return;
            m_view.hideKeyboard();
            m_view.destroy();
            m_view = null;
        }

        // The widgets the conversation view works on, made where the window's prefab lacks them:
        // the input, the content table over a big (global) and a small (alliance) scroll view, each
        // with a table of pooled rows.
        private void ensureWidgets()
        {
            GameObject input = UnityUtils.getTransform(gameObject, "Chat Input").gameObject;
            if (input.GetComponent<sw_UIInput>() == null)
            {
                input.AddComponent<UILabel>();
                input.AddComponent<sw_UIInput>();
            }

            GameObject content = UnityUtils.getTransform(gameObject, "Chatroom Content").gameObject;
            if (content.GetComponent<UITable>() == null) content.AddComponent<UITable>();

            foreach (string name in new string[] { "Scroll View Chat Big", "Scroll View Chat Small" })
            {
                GameObject scroll = UnityUtils.getTransform(content, name).gameObject;
                // Asked for a component, a blank placeholder makes one: look for the rows instead.
                if (scroll.GetComponentsInChildren<sw_UIWrapContent>(true).Length > 0) continue;
                scroll.AddComponent<UIPanel>();
                scroll.AddComponent<UIScrollView>();
                GameObject table = new GameObject("Table");
                table.transform.SetParent(scroll.transform, false);
                table.AddComponent<UITable>();
                sw_UIWrapContent wrap = table.AddComponent<sw_UIWrapContent>();
                wrap.itemSize = 40;
                for (int i = 0; i < POOLED_ROWS; i++)
                {
                    GameObject row = new GameObject("Chat Item " + i);
                    row.transform.SetParent(table.transform, false);
                    foreach (string label in new string[] { "Label Name", "Label Message", "Label Time" })
                    {
                        GameObject l = new GameObject(label);
                        l.transform.SetParent(row.transform, false);
                        // A row's widgets hang from its top, one row high.
                        l.transform.localPosition = new Vector3(0f, -20f, 0f);
                        l.AddComponent<UILabel>().height = 40;
                    }
                    GameObject replay = new GameObject("Button Replay");
                    replay.transform.SetParent(row.transform, false);
                    replay.AddComponent<UIButton>();
                }
            }
        }
    }
}
