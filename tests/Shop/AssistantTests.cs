/*
 * Tests the in-game AI assistant against a local Backend service. A helper builds the assistant's
 * view hierarchy by hand, points its chat and transcription URLs at the service, and opens it with
 * F10 and F11. The tests check the robot's random animation triggers and a streamed reply that
 * grows in its bubble. They also check that the send button and microphone toggle work again after
 * the service is unreachable, and that a recording becomes a WAV whose transcription is appended
 * to the question.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drone;
using Drone.AiModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Shop
{
    public class AssistantTests : GameTest
    {
        /// <summary>The assistant as the Main scene holds it, its URLs pointed at the given service; F10 and F11 open it.</summary>
        private static AiQuestionView Assistant(string service)
        {
            // The canvas stays inactive while the fields are assigned, so the view's components
            // only start once everything is wired, when the canvas is activated below.
            var root = Ui("Canvas");
            root.SetActive(false);
            var go = Ui("AiQuestionView", root.transform);
            var v = go.AddComponent<AiQuestionView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.API_URL = service + "ai/chat/completions";
            v.API_Audio_URL = service + "ai/audio/transcriptions";
            // Index 0 colors the reply bubbles and index 1 the user's bubbles, as the colors
            // checked in the first test show.
            v.dialogUiColorList = new List<Color> { Color.white, Color.cyan };
            v.aiRobot = Ui("AiRobot", go.transform);
            v.aiRobot.SetActive(false);
            v.aiRobotAnimatorController = v.aiRobot.AddComponent<AiRobotAnimatorController>();
            v.aiRobotAnimatorController.animator = v.aiRobot.AddComponent<Animator>();
            // The controller picks its triggers from these states, with switch times between 1 and
            // 3.
            v.aiRobotAnimatorController.animationStates = new List<string> { "Idle", "Wave", "Nod" };
            v.aiRobotAnimatorController.MinSwitchTime = 1;
            v.aiRobotAnimatorController.MaxSwitchTime = 3;
            v.aiRobotDialog = Ui("Dialog", v.aiRobot.transform);
            v.aiRobotDialog.SetActive(false);
            v.dialogParentRectTransform = (RectTransform)Ui("Dialogs", v.aiRobotDialog.transform).transform;
            // The bubble is registered as a prefab, and the view creates one copy of it under
            // Dialogs for each message.
            var bubble = Stubs.Assets.Prefab(Ui("Bubble"));
            var dialog = bubble.AddComponent<AiDialogUI>();
            dialog.bgImage = bubble.AddComponent<Image>();
            dialog.dialogText = Label("Text", bubble.transform);
            dialog.loadObj = Ui("Loading", bubble.transform);
            v.dialogPrefabmgr = new PrefabListUtility<AiDialogUI> { prefab = dialog, parentTransform = v.dialogParentRectTransform };
            v.sendBtn = Btn("Send", v.aiRobotDialog.transform);
            v.microphoneTog = Ui("Microphone", v.aiRobotDialog.transform).AddComponent<Toggle>();
            v.userInputField = Ui("Question", v.aiRobotDialog.transform).AddComponent<InputField>();
            // Before any question, this system message is the only entry in currentMessageList.
            v.startMessageList = new List<Message> { new Message { role = "system", content = "你是无人机飞行助手。" } };
            v.aiModelSendData = new AiModelSendData();
            root.SetActive(true);
            // One frame lets the view start before the keys are tapped.
            Stubs.Player.Step();
            Stubs.Devices.Tap(KeyCode.F10);
            Stubs.Devices.Tap(KeyCode.F11);
            return v;
        }

        /// <summary>The address of a service that has stopped.</summary>
        private string Unreachable()
        {
            // The using declaration disposes the backend when the method returns, so the returned
            // URL has nothing answering behind it.
            using var gone = new Backend(DataDir);
            return gone.Server.Url;
        }

        private static List<AiDialogUI> Bubbles(AiQuestionView v) =>
            Enumerable.Range(0, v.dialogParentRectTransform.childCount).Select(i => v.dialogParentRectTransform.GetChild(i).GetComponent<AiDialogUI>()).ToList();

        [Fact]
        public void F10AndF11OpenTheRobotAndItsDialogAndAQuestionStreamsItsReply()
        {
            using var backend = new Backend(DataDir);
            var v = Assistant(backend.Server.Url);
            Assert.True(v.aiRobot.activeSelf);
            Assert.True(v.aiRobotDialog.activeSelf);
            Assert.Single(v.currentMessageList);

            // Left alone, the robot plays random triggers from its list, never the same twice in a row.
            var animator = v.aiRobotAnimatorController.animator;
            Stubs.Player.Run(20);
            // Over 20 seconds with a switch every 1 to 3 seconds, between 6 and 21 triggers fire.
            Assert.InRange(animator.triggers.Count, 6, 21);
            Assert.All(animator.triggers, t => Assert.Contains(t, v.aiRobotAnimatorController.animationStates));
            // Each trigger is paired with the one after it to check that no trigger repeats back
            // to back.
            Assert.DoesNotContain(animator.triggers.Zip(animator.triggers.Skip(1)), p => p.First == p.Second);

            Stubs.UI.Type(v.userInputField, "怎么起飞？", false);
            Stubs.UI.Click(v.sendBtn);
            // Sending disables the button, clears the field and sets the robot to Idle before any
            // reply arrives.
            Assert.False(v.sendBtn.interactable);
            Assert.Equal("", v.userInputField.text);
            Assert.Equal("Idle", animator.triggers.Last());
            Stubs.Player.Step();
            var bubbles = Bubbles(v);
            Assert.Equal("怎么起飞？", bubbles[0].dialogText.text);
            // The user's bubble is cyan and the reply bubble white, and the reply bubble's loading
            // indicator stays on until text arrives.
            Assert.Equal(Color.cyan, bubbles[0].bgImage.color);
            Assert.Equal(Color.white, bubbles[1].bgImage.color);
            Assert.True(bubbles[1].loadObj.activeSelf);

            // The reply grows in its bubble as it streams in; the send button comes back at the end.
            var reply = "你问的是“怎么起飞？”，这是本次对话的第 1 个问题。";
            Assert.True(Stubs.Player.RunUntil(() => bubbles[1].dialogText.text != "", 5));
            // The partial text must be the start of the full reply and shorter than it, showing
            // the reply arrived in pieces.
            Assert.StartsWith(bubbles[1].dialogText.text, reply);
            Assert.True(bubbles[1].dialogText.text.Length < reply.Length);
            Assert.True(Stubs.Player.RunUntil(() => v.sendBtn.interactable, 5));
            Assert.Equal(reply, bubbles[1].dialogText.text);
            Assert.False(bubbles[1].loadObj.activeSelf);
            // When the stream ends, the full reply is added to the conversation as an assistant
            // message and random animation resumes.
            Assert.Equal(new[] { "system", "user", "assistant" }, v.currentMessageList.Select(m => m.role));
            Assert.Equal(reply, v.currentMessageList[2].content);
            Assert.True(v.aiRobotAnimatorController.isRandom);

            // The whole conversation goes with the next question.
            Stubs.UI.Type(v.userInputField, "降落呢？", false);
            Stubs.UI.Click(v.sendBtn);
            Assert.True(Stubs.Player.RunUntil(() => v.sendBtn.interactable, 5));
            Assert.Equal("你问的是“降落呢？”，这是本次对话的第 2 个问题。", Bubbles(v)[3].dialogText.text);
            NoExceptions();
        }

        [Fact]
        public void WhenTheChatServiceCannotBeReachedTheSendButtonComesBack()
        {
            var v = Assistant(Unreachable());
            Stubs.UI.Type(v.userInputField, "你好", false);
            Stubs.UI.Click(v.sendBtn);
            Assert.True(Stubs.Player.RunUntil(() => v.sendBtn.interactable, 5));
            // On failure the reply bubble stays empty and no assistant message is added, so the
            // user's question is the last entry.
            Assert.Equal("", Bubbles(v)[1].dialogText.text);
            Assert.Equal("user", v.currentMessageList.Last().role);
            Assert.True(v.aiRobotAnimatorController.isRandom);
            NoExceptions();
        }

        [Fact]
        public void WhenTheSpeechServiceCannotBeReachedTheMicrophoneComesBack()
        {
            var v = Assistant(Unreachable());
            Stubs.UI.Type(v.userInputField, "问：", false);
            // The first click starts recording and the second, 1.5 seconds later, stops it. The
            // toggle stays disabled until the failed upload returns, and the typed text is left
            // unchanged.
            Stubs.UI.Click(v.microphoneTog);
            Stubs.Player.Run(1.5f);
            Stubs.UI.Click(v.microphoneTog);
            Assert.False(v.microphoneTog.interactable);
            Assert.True(Stubs.Player.RunUntil(() => v.microphoneTog.interactable, 5));
            Assert.Equal("问：", v.userInputField.text);
            NoExceptions();
        }

        [Fact]
        public void TheMicrophoneRecordsAWavAndItsTextIsAppendedToTheQuestion()
        {
            using var backend = new Backend(DataDir);
            var v = Assistant(backend.Server.Url);
            Stubs.UI.Type(v.userInputField, "问：", false);

            Stubs.UI.Click(v.microphoneTog);
            Assert.True(Microphone.IsRecording(null));
            // Feeds one second of samples at a constant 0.5, so the remaining half second of the
            // recording is silence.
            Stubs.Devices.MicrophoneInput(Enumerable.Repeat(0.5f, 16000).ToArray());
            Stubs.Player.Run(1.5f);
            Stubs.UI.Click(v.microphoneTog);
            Assert.False(Microphone.IsRecording(null));
            Assert.False(v.microphoneTog.interactable);
            // A 44-byte WAV header plus 1.5 seconds at 16000 samples per second, that is 24000
            // samples of 2 bytes each, gives 48044 bytes.
            Assert.Equal(44 + 24000 * 2, v.recorderUploader.wavBytes.Length);
            // The same bytes are also written to the temporary file.
            Assert.Equal(v.recorderUploader.wavBytes, File.ReadAllBytes(v.recorderUploader.tempFilePath));
            Assert.True(Stubs.Player.RunUntil(() => v.microphoneTog.interactable, 5));
            // The transcription is appended after the text that was already in the field.
            Assert.Equal("问：（语音 1.5 秒）", v.userInputField.text);

            // Silence brings no text.
            Stubs.UI.Click(v.microphoneTog);
            // No microphone input is fed for this second recording, so only silence is uploaded
            // and the field keeps its earlier text.
            Stubs.Player.Run(1);
            Stubs.UI.Click(v.microphoneTog);
            Assert.True(Stubs.Player.RunUntil(() => v.microphoneTog.interactable, 5));
            Assert.Equal("问：（语音 1.5 秒）", v.userInputField.text);
            NoExceptions();
        }
    }
}
