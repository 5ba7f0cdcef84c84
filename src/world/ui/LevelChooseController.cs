/*
 * Drives the level choose popup over a blurred camera backdrop. The section arrows move through
 * sections 1 to 5 and the Chapter1–Chapter4 buttons pick a chapter. Both rewrite label texts built
 * from those two numbers. "Button" attacks the chosen chapter. A hologram material is loaded
 * asynchronously and animated in Update. Closing resets the back action, destroys the popup and
 * reports m_success. The static helpers check whether a command rank upgrade is allowed and handle
 * a successful upgrade by reloading the inbox.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;
using net;
using rpc;
using units;
using Engine;
using UI;
using Tutorial = settings.Tutorial;

namespace world.ui {
	public class LevelChooseController : MonoBehaviour {

		public LevelLayer.OnEvent OnClosed;

        private List<CommandRankSettings.RatingScore> m_ratingScores = null;
        private GameObject m_blurredBackBuffer = null;

        private UITexture m_characterTexture = null;

        private string m_failMessage = string.Empty;
        private bool m_success = false;
        private bool m_fail = false;

		private int m_sectionId = 1;
		private int m_chapterId = 1;
		private bool m_doneChallengeMessage = false;

		private GameObject m_sectionTitle;
		private GameObject m_chapterDescTitle;
		private GameObject m_chapterDescContent;

		/// <summary>
		/// True if any one holds: rank above 1, the upgrade request tutorial step is done, or the
		/// tutorial says the upgrade intro should show.
		/// </summary>
		public static bool allowPlayerToUpgradeCommandRank() {
			Player player = Player.getPlayer (UserSerialization.ELocation.Home);
			return player.CommandRank > 1 ||
				player.TutorialData.isDone (Constants.eTutorial.CommRankUpgradeRequestSent) ||
				Tutorial.shouldShowCommandRankUpgradeIntro ();
		}
		
		void Awake() {
			m_blurredBackBuffer = BlurredBackBufferDeferred.Create();
			BlurredBackBufferDeferred blurredBackBufferComp = m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>();
			blurredBackBufferComp.AddCamera(Camera.main);
			blurredBackBufferComp.Position = 0.0f;
		}

        void Start() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			NGUIUtils.enableItemCamera (false, true);
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			m_doneChallengeMessage = false;
			NGUIUtils.setClick(gameObject, "Button", onLevelSelected, true);

			UnityUtils.convertStrings(gameObject);

			// The material arrives later through onMaterialLoaded, so m_characterTexture stays
			// null until then and Update checks for that.
			updateLevelMask();

            Engine.ProcessManager.setOnBack(onBack);

			GameObject mainObj = GameObject.Find ("Main");

			// "Forward" steps back a section (next false) and "Next" steps ahead; both are clamped
			// in onClickChangeSection.
			NGUIUtils.setClick (mainObj, "Button Chapter Forward", () => {
				this.onClickChangeSection(false);
			});
			NGUIUtils.setClick (mainObj, "Button Chapter Next", () => {
				this.onClickChangeSection(true);
			});
			
			// GameObject.Find searches the whole scene by name, so these labels must exist and be
			// active; updateSectionDesc below uses them at once.
			m_sectionTitle = GameObject.Find("Label Section Title");
			m_chapterDescTitle = GameObject.Find("Label Chapter Title");
			m_chapterDescContent = GameObject.Find("Label Chapter Content");

			GameObject tableObj = GameObject.Find ("Table");

			int chapterCount = 4;
			for (int i= 1; i <= chapterCount; ++i) {
				// Copies the loop variable so each closure keeps its own chapter number instead of
				// sharing one variable across iterations.
				int id = i;
				NGUIUtils.setClick(tableObj, "Chapter" + i, () => {
					this.updateChapterDesc(id);
				});
			}

			updateSectionDesc (m_sectionId);
        }

		/// <summary>
		/// Shows the badge on chapters whose index is at most unlockedChapter; it is called with
		/// the section id, so section 3 badges chapters 1–3 and section 5 badges all four.
		/// </summary>
		void updateChapterComplementFlag(int unlockedChapter) {
			int chapterCount = 4;
			for (int i= 1; i <= chapterCount; ++i) {
				bool isShowFlag = i <= unlockedChapter;

				GameObject chapterObj = GameObject.Find("Chapter"+i);

				chapterObj.transform.Find("Badge/Sprite Badge").gameObject.SetActive(isShowFlag);
			}
		}

		/// <summary>
		/// Moves one step and clamps to 1..5: from 5, next gives 6, clamped to 5; from 1, previous
		/// gives 0, clamped to 1.
		/// </summary>
		void onClickChangeSection(bool next) {
			int maxSection = 5;
			int minSection = 1;

			m_sectionId = next ? m_sectionId + 1 : m_sectionId - 1;
			m_sectionId = m_sectionId > maxSection ? maxSection : m_sectionId;
			m_sectionId = m_sectionId < minSection ? minSection : m_sectionId;

			updateSectionDesc (m_sectionId);
		}

		/// <summary>
		/// Records the chosen chapter and builds both texts from section and chapter; section 2,
		/// chapter 3 gives "NO3 level:chapterTitle_2_3" and "level:chapterDesc_2_3".
		/// </summary>
		void updateChapterDesc(int chapterId) {
			m_chapterId = chapterId;
			m_chapterDescTitle.GetComponent<UILabel> ().text = "NO" + chapterId +" " 
				+ "level:chapterTitle_" + m_sectionId + "_" + chapterId;
		
			m_chapterDescContent.GetComponent<UILabel> ().text = "level:chapterDesc_" + m_sectionId + "_" + chapterId;
		}
		
		void updateSectionDesc(int sectionId) {
			m_sectionTitle.GetComponent<UILabel> ().text = "level:sectionTitle" + sectionId;

			// Reuses the current m_chapterId, so changing section keeps the selected chapter and
			// only refreshes its texts.
			updateChapterDesc (m_chapterId);
			updateChapterComplementFlag (sectionId);
		}

        private void onBack(object data) {
            onClose();
        }

		void Update () {
            // Animate the material effect
            if (m_characterTexture != null && m_characterTexture.drawCall != null) {
                m_characterTexture.drawCall.dynamicMaterial.SetFloat("Time", Time.fixedTime);
            }

            // Fires this dispatcher event every frame the popup exists, whenever a handler is
            // attached.
            if(UIDispatcher.Instance.OnCommandRankScreenOpen != null) {
                UIDispatcher.Instance.OnCommandRankScreenOpen();
            }
		}

        void OnDestroy() {
            NGUIUtils.enableItemCamera(false, false);
            BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
            m_blurredBackBuffer = null;
        }

        /// <summary>
        /// Requests the hologram material from the cache; the result goes to onMaterialLoaded.
        /// </summary>
        void updateLevelMask() {
            MaterialCache.getMaterial(new ResourceLoader.LoadData<Material>() {
                Url = "ftue:HologramCommander_01_Pass",
                onAssetLoaded = onMaterialLoaded
            });
		}

        private void onMaterialLoaded(Material asset, object data) {
            // set the texture material
            m_characterTexture = UnityUtils.getTransform(gameObject, "Sprite Colonel").GetComponent<UITexture>();
            m_characterTexture.material = asset;
        }

        void onClose() {
            ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy (gameObject);
			OnClosed(m_success);
        }

        void onLevelSelected() {
			// Passes the chapter last clicked, which starts at 1; the popup stays open afterwards.
			CombatInstance.AttackLevel (m_chapterId);
        }

        /// <summary>
        /// Collects object and power templates that unlock at the next command rank, grows the
        /// table by cloning its first child until there is one slot per item, then fills each slot
        /// with a 3D model or an icon and a name label.
        /// </summary>
        void addItems() {
            Transform table = UnityUtils.getTransform(gameObject, "Table");

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			bool isLocal = CYTATEC.instance.getEnvironment() == 1;

			// Only items whose required rank is exactly one above the player's qualify; rank 3
			// shows only rank 4 items.
			int maxCommanRank = player.CommandRank + 1;
			List<VisibleItem> visibleItems = new List<VisibleItem>();
			foreach (KeyValuePair<string, ObjectTemplate> item in ObjectTemplate.Templates) {
				if (item.Value.RequiredCommandRank == maxCommanRank) {
					// DevOnly templates are skipped unless the environment value equals 1.
					if (item.Value.DevOnly == false || isLocal == true) {
						if (item.Value.CollectionMultiplier == null) {
							string name = string.Empty;
							bool setPristine = false;
							// Fills name and setPristine through ref; a null result drops the
							// template from the list.
							string template = ObjectTemplate.getTemplateDisplayName(item.Value, ref name, ref setPristine);
							if (template != null) {
								VisibleItem visibleItem = new VisibleItem();
								visibleItem.ObjectTemplate = item.Value;
								visibleItem.Name = name;
								visibleItem.Template = template;
								visibleItem.Scale = item.Value.DisplayScale;
								visibleItem.SetPristine = setPristine;

								visibleItems.Add(visibleItem);
							}
						}
					}
				}
			}

			foreach (KeyValuePair<string, PowerTemplate> item in PowerTemplate.PowerTemplates) {
				if(item.Value.RequiredCommandRank == maxCommanRank) {
					if(item.Value.DevOnly == false || isLocal == true) {
						VisibleItem visibleItem = new VisibleItem();
						visibleItem.Name = item.Value.Name;
						visibleItem.Icon = item.Value.Icon;

						visibleItems.Add(visibleItem);
					}
				}
			}

			// With 5 items and 2 existing slots, extra is 3 and three copies of the first slot are
			// made; if there are more slots than items, none are removed. When extra is positive,
			// the table needs at least one child to copy.
			int extra = visibleItems.Count - table.transform.childCount;
			for (int i = extra; i > 0; --i) {
				UnityUtils.copy(table.transform.GetChild(0).gameObject);
			}

			UITable comp = table.GetComponent<UITable> ();
			comp.Reposition();
			
			int offset = 0;
			float displayScale = 0.6f;
			// Items fill slots in list order, object templates first and then powers.
			foreach (VisibleItem visibleItem in visibleItems) {
				GameObject obj = table.transform.GetChild (offset).gameObject;
				++offset;

				// Only object template items carry a Template, so power items always take the icon
				// branch.
				if(visibleItem.Template != null) {
					// The model's scale is DisplayScale times 0.6; a DisplayScale of 2.0 gives
					// 1.2.
					GameObject model = UnityUtils.createDisplayObject(obj.transform, visibleItem.Template, visibleItem.Scale * displayScale);
					if(visibleItem.SetPristine == true) {
						UnityUtils.setMode(model, "Pristine");
						CommandShipModule.addShipToObject(model, visibleItem.ObjectTemplate);
						UnityUtils.playAnimation(model, "BuildMenu");
					}

					UnityUtils.SetLayer(model, NGUIUtils.LAYER_UI_OBJECT);

					model.transform.position = Vector3.zero;
					// The localPosition assignment decides the final placement relative to the
					// slot, after position was zeroed.
					model.transform.localPosition = new Vector3(0.0f, -20.0f, 20.0f);
					model.transform.localRotation = Quaternion.Euler(20.0f, -135, 15);

					int upgradeLevel = UpgradeMatrix.getLevel(visibleItem.ObjectTemplate.Id);
					UnityUtils.setNumber(model, upgradeLevel);
				}
				else if(visibleItem.Icon != null) {
					Transform iconTransform = UnityUtils.getTransform(obj, "Sprite Icon");
					iconTransform.gameObject.SetActive(true);
					UISprite icon = iconTransform.GetComponent<UISprite>();
					icon.spriteName = visibleItem.Icon;
				}

				NGUIUtils.setLabel(obj, "Label", visibleItem.Name);
			}
		}
        /// <summary>
        /// Describes one table entry: object items use ObjectTemplate, Template, Scale and
        /// SetPristine; power items use Icon; both use Name.
        /// </summary>
        private class VisibleItem : System.Object {
            public ObjectTemplate ObjectTemplate;
            public string Name;
            public string Template;
            public string Icon;
            public float Scale;
            public bool SetPristine;
        }

        /// <summary>
        /// Reloads the inbox only when the dispatcher and its inbox listener exist and the data is
        /// a dictionary whose "action" parses to a nonzero int; int.Parse throws on non-numeric
        /// text. Achievements are reported in every case.
        /// </summary>
        public static void onUpgradeRankSuccess(object dataObj) {
            if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnInboxUpdated != null) {
                if (dataObj is Dictionary<string, object>) {
                    Dictionary<string, object> dataDict = (Dictionary<string, object>)dataObj;
                    if (dataDict.ContainsKey("action")) {
                        int action = int.Parse(dataDict ["action"].ToString());

                        if (action != 0) {
                            ResponsePromise promise = rpc.Transaction.inbox(-1, "cmes");
                            promise.onSuccess = OnInboxLoadSuccess;
                        }
                    }
                }
            }

            Platform.Achievements.report();
        }

        /// <summary>
        /// Hands the loaded inbox to the world dispatcher for its listeners.
        /// </summary>
        private static void OnInboxLoadSuccess(object inboxData) {
            WorldDispatcher.inboxUpdated(inboxData);
        }
    }
}
