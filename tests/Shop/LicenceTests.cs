/*
 * Checks the activation-code view and the VR unlock popup against a Backend built on the test's
 * data folder. CdKey builds a CDKeyView with its private fields filled by name and its loading
 * view placed beside it. OpenCdKey keeps the canvas inactive while building, so the view wakes
 * only once every field is set. The tests cover refused codes and the trial minute that ends in a
 * paused, forced-open view, a Pro player seen offline, and a VR code the server refuses.
 */
using System.Linq;
using Drone;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Shop
{
    public class LicenceTests : GameTest
    {
        private CDKeyView CdKey(Transform parent)
        {
            var go = Ui("CDKeyView", parent);
            var v = go.AddComponent<CDKeyView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.contentTrans = (RectTransform)Ui("Content", go.transform).transform;
            Set(v, "activationInput", Ui("Code", v.contentTrans).AddComponent<InputField>());
            Set(v, "errorText", Label("Error", v.contentTrans));
            Set(v, "activateBtn", Btn("Activate", v.contentTrans));
            Set(v, "revokeBtn", Btn("Revoke", v.contentTrans));
            // This turns on the trial countdown that the first test waits out.
            Set(v, "enableCountdown", true);
            v.loadingView = Loading(parent);
            return v;
        }

        private CDKeyView OpenCdKey()
        {
            var root = Ui("Canvas");
            root.SetActive(false);
            var view = CdKey(root.transform);
            root.SetActive(true);
            Stubs.Player.Step();
            return view;
        }

        [Fact]
        public void CodesAreRefusedAndWithoutProTheTrialEndsInThePausedPopup()
        {
            using var backend = new Backend(DataDir);
            Manager(false).isEvreno = true;
            var view = OpenCdKey();
            var input = Get<InputField>(view, "activationInput");
            var error = Get<Text>(view, "errorText");
            // The start time is taken once the countdown's log line appears, so the 60 s is
            // measured from there.
            Assert.True(Stubs.Player.RunUntil(() => Stubs.Log.All.Any(e => e.message == "倒计时开始激活"), 5));
            float started = Time.unscaledTime;
            Assert.True(Get<Button>(view, "activateBtn").gameObject.activeSelf);
            Assert.False(Get<Button>(view, "revokeBtn").gameObject.activeSelf);

            Stubs.UI.Type(input, "   ");
            Stubs.UI.Click(Get<Button>(view, "activateBtn"));
            // The blank code is refused straight after the click, without the player being run.
            Assert.Equal("请输入激活码", error.text);
            Stubs.UI.Type(input, "ABCD-1234-5678-WXYZ");
            Stubs.UI.Click(Get<Button>(view, "activateBtn"));
            // The invalid-code reply comes from the backend, so the player is run until it
            // arrives.
            Assert.True(Stubs.Player.RunUntil(() => error.text == "激活码无效" && error.gameObject.activeSelf, 5));
            Assert.False(GameManager.Instance.isEvrenoPro);
            Assert.True(input.interactable);

            // The minute runs out: the view is forced open and the game paused.
            Assert.False(view.IsShow);
            Assert.True(Stubs.Player.RunUntil(() => TimeScaleManager.Instance.IsPaused, 61));
            // The pause must come 59.9 to 60.2 s after the countdown started.
            Assert.InRange(Time.unscaledTime - started, 59.9f, 60.2f);
            Assert.True(view.IsShow);
            Assert.Equal(0f, Time.timeScale);
            Stubs.Player.Run(0.5f);
            // Within half a second the forced-open view has faded in to full alpha, to three
            // decimals.
            Assert.Equal(1f, view.canvasGroup.alpha, 3);
            NoExceptions();
        }

        [Fact]
        public void AProPlayerOfflineSeesTheMaskedCodeAndDeactivationIsRefused()
        {
            // The backend is disposed at once, so while the view opens the binding query fails;
            // the error log assertion below relies on that.
            new Backend(DataDir).Dispose();
            var gm = Manager(false);
            gm.isEvreno = true;
            gm.ActiveEvrenoPro("ABCD12345678WXYZ", true);
            var view = OpenCdKey();
            var input = Get<InputField>(view, "activationInput");
            var revoke = Get<Button>(view, "revokeBtn");
            // The first and last four characters are kept and the middle eight are masked:
            // "ABCD12345678WXYZ" shows as "ABCD********WXYZ".
            Assert.True(Stubs.Player.RunUntil(() => input.text == "ABCD********WXYZ", 5));
            Assert.True(revoke.gameObject.activeSelf);
            Assert.False(Get<Button>(view, "activateBtn").gameObject.activeSelf);
            Assert.False(input.interactable);
            Assert.Contains(Stubs.Log.Of(LogType.Error), e => e.message.StartsWith("查询绑定状态失败"));

            // A live backend answers the revoke with "machine not activated", while the local Pro
            // flag and code stay as they were.
            using var backend = new Backend(DataDir);
            Stubs.UI.Click(revoke);
            var error = Get<Text>(view, "errorText");
            Assert.True(Stubs.Player.RunUntil(() => error.gameObject.activeSelf, 5));
            Assert.Equal("该机器未激活", error.text);
            Assert.True(gm.isEvrenoPro);
            Assert.Equal("ABCD12345678WXYZ", gm.evreNoActiveCode);
            // With Pro the trial countdown never starts.
            Stubs.Player.Run(61);
            Assert.False(TimeScaleManager.Instance.IsPaused);
            NoExceptions();
        }

        [Fact]
        public void VrUnlockIsRefusedByTheServer()
        {
            using var backend = new Backend(DataDir);
            backend.Server.SeedAccount("pilot@example.com", "secret", true);
            var root = Ui("Canvas");
            root.SetActive(false);
            var view = VrPopup(root.transform);
            // With this set, Show pauses the game, and closing the popup unpauses it.
            view.pauseGameOnShow = true;
            root.SetActive(true);
            Stubs.Player.Step();

            // Signed out, the server asks for a login; both panels stay hidden while it is asked.
            view.Show(true);
            Assert.True(TimeScaleManager.Instance.IsPaused);
            // While the binding query is in flight, both panels are hidden and activate cannot be
            // pressed; isRequesting clears when the reply arrives.
            Assert.False(view.inputPanel.activeSelf || view.openPanel.activeSelf);
            Assert.False(view.activateBtn.interactable);
            Assert.True(Stubs.Player.RunUntil(() => !view.isRequesting, 5));
            Assert.Equal("请先登录", view.errorText.text);
            Assert.True(view.inputPanel.activeSelf);

            bool signedIn = false;
            UserCenter.Instance.Login("pilot@example.com", "secret", () => signedIn = true, null);
            Assert.True(Stubs.Player.RunUntil(() => signedIn, 5));
            // After logging in, the binding status is queried again, and this time no error shows.
            view.RefreshBindingStatus();
            Assert.True(Stubs.Player.RunUntil(() => !view.isRequesting, 5));
            Assert.True(view.inputPanel.activeSelf);
            Assert.False(view.openPanel.activeSelf);
            Assert.False(view.errorText.gameObject.activeSelf);

            Stubs.UI.Type(view.activeCodeIF, "VR-CODE-0001");
            Stubs.UI.Click(view.activateBtn);
            Assert.True(Stubs.Player.RunUntil(() => !view.isRequesting, 5));
            // The refused code leaves the popup not activated, with the typed code kept in the
            // field.
            Assert.Equal("激活码无效", view.errorText.text);
            Assert.False(view.isActivated);
            Assert.Equal("VR-CODE-0001", view.activeCodeIF.text);
            Stubs.UI.Click(view.closeBtn);
            Assert.False(TimeScaleManager.Instance.IsPaused);
            NoExceptions();
        }
    }
}
