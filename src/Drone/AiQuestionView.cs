/*
 * Runs an in-scene chat panel that sends typed or spoken questions to a remote chat service and
 * streams the replies into dialog bubbles. The microphone toggle records audio, sends it for
 * transcription and appends the returned text to the input field. The send button turns that text
 * into a user message. currentMessageList holds the conversation and is passed to aiModelSendData,
 * so each request carries the history; ShowDialog resets it from startMessageList.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using Drone.AiModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class AiQuestionView : UIView
    {
        public CanvasGroup canvasGroup;

        public List<Color> dialogUiColorList = new List<Color>();

        public PrefabListUtility<AiDialogUI> dialogPrefabmgr;
        /// <summary>
        /// Bubble that streamed reply text is written into; OnAddDialog sets it for each non-user
        /// bubble.
        /// </summary>
        public AiDialogUI currentAiDialogUI;

        public string API_Audio_URL = "https://api.siliconflow.cn/v1/audio/transcriptions";
        public string API_URL = "https://api.siliconflow.cn/v1/chat/completions";
        public string API_KEY = "Bearer YOUR_API_KEY";


        public Button sendBtn;
        public Toggle microphoneTog;
        public InputField userInputField;

        public GameObject aiRobot;
        public GameObject aiRobotDialog;

        public List<Message> startMessageList = new();
        public List<Message> currentMessageList = new();
        public AiModelSendData aiModelSendData;
        public AiAudioToTextlSendData aiAudioToTextlSendData = new();
        public AiRobotAnimatorController aiRobotAnimatorController;


        public RecorderUploaderUtils recorderUploader = new RecorderUploaderUtils();

        public RectTransform dialogParentRectTransform;

        protected override void Start()
        {
            Init();
            sendBtn.onClick.AddListener(SendAiModelMessage);

            // Replaces the instance from the field initializer; the listeners below and OnDestroy
            // use this one.
            recorderUploader = new();
            microphoneTog.onValueChanged.AddListener((v) =>
            {
                if (v)
                {
                    recorderUploader.StartRecording();
                }
                else
                {
                    // Turning the toggle off ends the recording, copies its file path and bytes
                    // into the transcription request and locks the toggle until the reply arrives.
                    recorderUploader.StopAndUpload();
                    aiAudioToTextlSendData.file = recorderUploader.tempFilePath;
                    aiAudioToTextlSendData.data = recorderUploader.wavBytes;
                    microphoneTog.interactable = false;
                    AiModelRequest.GetAiModelAudioToTestStreamData(API_Audio_URL, API_KEY, aiAudioToTextlSendData,
                        response =>
                        {
                            microphoneTog.interactable = true;
                            // Appends rather than replaces, so repeated recordings, or typed text
                            // plus a recording, accumulate in the field.
                            userInputField.text += response;
                        });
                }

            });
        }


        public override void Init()
        {
            base.Init();
        }

        public void SendAiModelMessage()
        {
            if (userInputField.text == "")
            {
                return;
            }

            Message userMessage = new Message();
            userMessage.role = "user";
            userMessage.content = userInputField.text;
            userInputField.text = "";

            // Only the completion callback re-enables the button, so one request runs at a time.
            sendBtn.interactable = false;


            currentMessageList.Add(userMessage);

            // The list itself is assigned, not a copy, so the request holds this message and all
            // earlier ones.
            aiModelSendData.messages = currentMessageList;

            OnAddDialog(userMessage);
            // The blank message takes OnAddDialog's non-user branch, which creates the empty reply
            // bubble that both callbacks write into.
            OnAddDialog(new Message());
            aiRobotAnimatorController.SetRandom(false);
            AiModelRequest.GetAiModelReplyQuestionStreamData(API_URL, API_KEY, aiModelSendData, (list) =>
            {
                // Joins the delta content of every chunk received and replaces the bubble's whole
                // text, so chunks "Hel" and "lo" show "Hello". The parent is then moved to its
                // height to keep the new text in view.
                string replyContent = string.Join("", list.Select(response => response.choices[0].delta.content));
                currentAiDialogUI.SetDialog(replyContent);
                dialogParentRectTransform.anchoredPosition = new Vector2(dialogParentRectTransform.anchoredPosition.x, dialogParentRectTransform.sizeDelta.y);
            }, (list) =>
            {
                // The reply is stored under the first chunk's role, so the next request includes
                // it.
                string replyContent = string.Join("", list.Select(response => response.choices[0].delta.content));
                // Nothing arrived (the service could not be reached): there is no reply to keep.
                if (list.Count > 0)
                currentMessageList.Add(new Message()
                {
                    role = list[0].choices[0].delta.role,
                    content = replyContent

                });
                // These run even when nothing was stored, so the panel is usable again after a
                // failed request.
                aiRobotAnimatorController.SetRandom(true);
                sendBtn.interactable = true;
            });
        }
        /// <summary>
        /// Non-streamed variant: shows one reply, scrolls the parent to half its height in the
        /// first callback and restores the robot animation in the second, then stores the reply and
        /// re-enables sending.
        /// </summary>
        public void OnReceiveAiModelMessage(AiModelReplyData aiModelReplyData)
        {
            currentAiDialogUI.SetDialog(aiModelReplyData.choices[0].delta.content, true,
            () =>
            {
                dialogParentRectTransform.anchoredPosition = new Vector2(dialogParentRectTransform.anchoredPosition.x, dialogParentRectTransform.sizeDelta.y / 2);
            }
            , () =>
            {
                Debug.LogWarning(123456);
                aiRobotAnimatorController.SetRandom(true);
            });
            currentMessageList.Add(aiModelReplyData.choices[0].delta);
            sendBtn.interactable = true;
        }

        public void ShowDialog()
        {
            // Only opening resets the conversation; closing keeps both the history and the
            // bubbles.
            aiRobotDialog.SetActive(!aiRobotDialog.activeSelf);
            if (aiRobotDialog.activeSelf)
            {
                currentMessageList.Clear();
                dialogPrefabmgr.DestroyAllPrefabs();
                // Copying entry by entry keeps later Adds from changing startMessageList.
                foreach (var item in startMessageList)
                {
                    currentMessageList.Add(item);
                }
                sendBtn.interactable = true;
            }

        }

        public void OnUpdateDialog()
        {
        }

        public void OnAddDialog(Message message)
        {
            var dialog = dialogPrefabmgr.CreatePrefab();

            // User bubbles get their text at once and colour index 1. Other bubbles get colour
            // index 0, start empty and become the reply target, so dialogUiColorList needs at
            // least two entries.
            if (message.role == "user")
            {
                dialog.SetDialog(message.content);
                dialog.SetBGColor(dialogUiColorList[1]);
            }
            else
            {
                currentAiDialogUI = dialog;
                dialog.SetBGColor(dialogUiColorList[0]);
                dialog.SetDialog("");
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F10))
            {
                aiRobot.SetActive(!aiRobot.activeSelf);
            }
            // F11 works only while the robot is visible; F10 toggles the robot itself.
            if (aiRobot.activeSelf && Input.GetKeyDown(KeyCode.F11))
            {
                ShowDialog();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            recorderUploader.StopAndUpload();
            recorderUploader = null;
        }

        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            if (IsShow == isShow)
            {
                return;
            }
            IsShow = isShow;
            if (isShow)
            {

                // SetUpdate(true) runs the fade on unscaled time, so it still plays when
                // Time.timeScale is zero.
                canvasGroup.DOFade(1, 0.3f).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(true);
                });
            }
            else
            {
                canvasGroup.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() =>
                {
                    // Hiding stops the recorder once the fade-out completes.
                    recorderUploader.StopAndUpload();
                    canvasGroup.Show(false);
                });
            }
        }
    }
}
