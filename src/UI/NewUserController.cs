/*
 * Runs the player name registration popup. create loads the prefab, pre-fills the last saved name
 * and binds the submit button. onSubmit checks the entry locally, then sends it through
 * User.register. A success saves the returned name and reconnects chat with new credentials. A
 * failure or local error shows a popup that re-arms the input. Destroying the object always calls
 * the onClosed callback.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Engine;
using daltezo.chat;
using rpc;
using utils;
using settings;
using net;

namespace UI
{
	public class NewUserController : MonoBehaviour
	{
		public delegate void Callback();
		
		/// <summary>
		/// Set while a register request is pending, and cleared when it answers or when an alert
		/// popup is dismissed. onSubmit ignores clicks while it is set.
		/// </summary>
		private bool m_busy = false;
		private string m_tryName;
		/// <summary>
		/// The name loaded from PlayerPrefs, used to detect a resubmission of the same name.
		/// </summary>
		private string m_startingName;
		private Callback m_onClosed;
		
		public static NewUserController create(Callback onClosed)
		{
			GameObject frame = NGUIUtils.Create("UI/Game/Registration_PlayerName", 1);
			NewUserController controller = frame.AddComponent<NewUserController>();
			controller.m_onClosed = onClosed;

			NGUIUtils.setTarget(frame, frame);
			frame.convertStrings();

            controller.m_startingName = PlayerPrefs.GetString("name");
            controller.nameEntry = controller.m_startingName;

			NGUIUtils.setClick(frame, "Button", controller.onSubmit);

			return controller;
		}

		private void Start()
		{
			initInput();
		}

		private bool busy
		{
			get { return m_busy; }
			set	{ m_busy = value; }
		}

        /// <summary>
        /// Reads and writes the input widget directly on every access. Nothing is cached.
        /// </summary>
        public string nameEntry
        {
            get
            {
                return gameObject.getTransform("Main").gameObject.getWidget<UIInput>("Label Name").value;
            }
            set
            {
                gameObject.getTransform("Main").gameObject.getWidget<UIInput>("Label Name").value = value;
            }
        }

		private void OnDestroy()
		{
			m_onClosed.Invoke();
			m_onClosed = null;
		}

		private void close()
		{
			Destroy(gameObject);
		}

		private void onSubmit()
		{
			if (!m_busy)
			{
                m_tryName = nameEntry;
                // The emptiness check trims whitespace, but the length limit and the regex check
                // apply to the untrimmed entry.
                if (m_tryName != null && m_tryName.Trim().Length > 0)
				{
					if (m_tryName.Length > Settings.MaxNameLength)
					{
						alert(Localizer.lookup("notices", "nameEntryLengthError", Localizer.sub("length", Settings.MaxNameLength.ToString())));
					}
					else if (!TextRegexManager.nickNamePass(m_tryName))
					{
						alert(Localizer.lookup("notices", "nameEntryillegal"));
                    }
					else if (m_tryName == m_startingName)
					{
						PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "nameEntryNoChange"), PopupLayer.EType.YesNo, onSameNameQuery);
                        popup.Header = Localizer.lookup("ui", "genericPopupHeader");
                        popup.Icon = "ic_Settings";
						popup.AdditionalCameras.Add(NGUIUtils.UiCam);
						LayerManager.Current.addLayer(popup);
					}
					else
					{
						submit();
					}
				}
				else
				{
					alert(Localizer.lookup("notices", "nameEntryEmptyError"));
				}
			}
		}

		private void onSubmitSuccess(object data)
		{
			busy = false;

			var dict = data as Dictionary<string, object>;
			// The name saved is the one returned by the server, not the typed entry.
			m_tryName = dict["name"] as string;
			PlayerPrefs.SetString("name", m_tryName);
			// Chat credentials come from the session after registration, so chat reconnects under
			// the registered identity.
			PlayerPrefs.SetInt("registered", 1);
            ChatController.Instance.ChatConfig.UserName = CYTATEC.instance.getUserName();
            ChatController.Instance.ChatConfig.Password = CYTATEC.instance.getSessionToken();
            ChatController.Instance.Reconnect();

            if (UIDispatcher.Instance.OnNameChanged != null)
            {
                UIDispatcher.Instance.OnNameChanged();
            }

			close();	
		}

		private void onSubmitFailure(int code)
		{		
			busy = false;

			// Server code 207 reports the name in use, and 210 reuses the length message. Any
			// other code gets the generic error.
			if (code == 207)
			{
				alert(Localizer.lookup("notices", "nameEntryInUseError"));
			}
			else if (code == 210)
			{
				 alert(Localizer.lookup("notices", "nameEntryLengthError", Localizer.sub("length", Settings.MaxNameLength.ToString())));
			}
			else
			{
				alert(Localizer.lookup("notices", "nameEntryError"));
			}
		}
		
		private void initInput()
		{
            UIInput input = gameObject.getTransform("Main").gameObject.getWidget<UIInput>("Label Name");
			input.hideInput = false;
			// The character limit matches Settings.MaxNameLength, the same limit onSubmit checks.
			input.characterLimit = Settings.MaxNameLength;
			input.isSelected = true;
		}
		
		private void submit()
		{
			busy = true;
			ResponsePromise response = User.register(m_tryName);
			response.onSuccess = onSubmitSuccess;
			response.onFailure = onSubmitFailure;
		}
		
		private void onSameNameQuery(PopupLayer.EResult result, object data)
		{
			// Any result other than Yes, including a dismissal, returns focus to the input without
			// submitting.
			if (result == PopupLayer.EResult.Yes) // result maybe set to DEFAULT if a modal scoping event, like clicking outside the box cancels.
			{
				submit();
			}
			else
			{
				initInput();
			}
		}
		
		private void alert(string message)
		{
			// Dismissing the alert clears busy and reselects the input, so the player can try
			// again.
			PopupLayer popup = new PopupLayer(message, PopupLayer.EType.Ok, delegate(PopupLayer.EResult result, object obj)
			{
				busy = false;
				initInput();
			});
            popup.Header = Localizer.lookup("ui", "error");
			LayerManager.Current.addLayer(popup);
        }
	}
}
