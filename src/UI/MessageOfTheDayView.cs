/*
 * Shows the player alliance's message of the day and insignia, and lets members with the "modify"
 * right edit it. Start calls init, which reads the alliance description and then either wires the
 * input's submit event for editors or fills a read-only label for everyone else. On submit, the
 * text goes through a word filter for the current chat channel. Only text that passes is sent as
 * the alliance's new description.
 */
using UnityEngine;
using world.alliance;
using utils;
using net;

namespace UI {
    public class MessageOfTheDayView : MonoBehaviour {
        private UIInput m_input;
        
        public MessageOfTheDayView() {}

        public void Start () {
            this.init ();
        }

        public void init() {
            m_input = gameObject.GetComponent<UIInput> ();
            BoxCollider btn = gameObject.GetComponent<BoxCollider> ();

            // This right decides the branch below and whether the collider is enabled.
            bool hasRight = Alliance.PlayerAlliance.memberHasRight (CYTATEC.instance.getUserId (), "modify");

            btn.enabled = hasRight;

            string content = Alliance.PlayerAlliance.Info.Description;
            // An empty description becomes null, so editors see the input's default prompt
            // instead.
            content = (string.IsNullOrEmpty (content)) ? null : content;
            if (hasRight) {
                EventDelegate.Add(m_input.onSubmit, delegate(){ 
                    onSubmitMsgOfTheDay(m_input);
                });
                m_input.defaultText = Localizer.lookup ("ui", "chat_enter_messageoftheday");
                m_input.value = content;
                m_input.hideInput = false;
            } else {
                NGUIUtils.setLabel (gameObject, "Label Message", content);
            }

            Transform icon = UnityUtils.getTransform( gameObject, "Sprite Insignia" );
            AllianceBadge.CreateOnSprite ( icon.gameObject, Alliance.PlayerAlliance.Info.Insignia );
        }

        private void onSubmitMsgOfTheDay(UIInput inputComp){
            AllianceInfo info = Alliance.PlayerAlliance.Info;

            bool matchResult = false;


            // The filtered text replaces the input value, so rejected text shows the localized
            // warning and nothing is sent.
            m_input.value = RegexContent(m_input.value, out matchResult);
            if(!matchResult){
               // Only the description argument changes; invitational level and rating requirement
               // are passed back unchanged from the current info.
               Alliance.PlayerAlliance.modify(null, null, inputComp.value, info.InvitationalLevel, null, null, info.RatingRequirement, null);
            }
        }
        private string RegexContent(string _text, out bool isMatch){
            isMatch = false;
            if (string.IsNullOrEmpty (_text)) {
                // Empty input returns null with isMatch false, so the submit handler still sends
                // it and the description is cleared.
                return null;
            }
            else{
                string chatChannel = ChatUIController.m_chatChannel;
                // A false result means the text failed the filter for the channel stored in
                // ChatUIController.
                bool result = TextRegexManager.wordPass(chatChannel, _text);

                if(!result){
                    isMatch = true;
                    _text = Localizer.lookup ("ui", "chat_contentillegal");
                }
                return _text;
            }

        }
        
    }
}
