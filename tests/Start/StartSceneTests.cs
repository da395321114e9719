/*
 * Drives the start scene's UI flows the way a player would: StartScene.Load builds the scene,
 * Stubs.UI clicks and types, and Stubs.Player advances frames or seconds. It covers restoring the
 * remembered account, the intro and a single load of Main through SceneLoader, offline
 * registration and login, the send-code cooldown, and the exit confirmation. Tests that come back
 * to the scene call Stubs.Player.Reset and GameState.Reset before loading again, so only what the
 * game saved carries over.
 */
using Drone;
using Host;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Start
{
    public class StartSceneTests : GameTest
    {
        /// <summary>
        /// Used as the RunUntil condition for the switch to Main.
        /// </summary>
        private bool MainLoaded() => SceneManager.GetActiveScene().name == "Main";

        [Fact]
        public void LoginScreenFadesInWithTheRememberedAccount()
        {
            // These values are written before the scene loads because the login view reads them
            // when it opens.
            CacheManager.SetLastUsername("amy@example.com");
            CacheManager.SetCachePasswordState(true);
            CacheManager.SetLastPassword("pw-1");
            var s = StartScene.Load(false);
            Stubs.Player.Run(1f);
            // After 1 s the fade-in has finished: full alpha to three decimals and unit scale.
            Assert.Equal(1f, s.loginView.canvasGroup.alpha, 3);
            Assert.Equal(Vector3.one, s.loginView.transform.localScale);
            Assert.Equal("amy@example.com", s.loginView.usernameIF.text);
            Assert.Equal("pw-1", s.loginView.passwordIF.text);
            Assert.True(s.loginView.cacheToggle.isOn);
            Assert.False(s.loginView.loginError.gameObject.activeSelf);

            // With password caching off, a reload restores only the username and leaves the
            // password field empty.
            CacheManager.SetCachePasswordState(false);
            Stubs.Player.Reset();
            s = StartScene.Load(false);
            Stubs.Player.Step();
            Assert.Equal("amy@example.com", s.loginView.usernameIF.text);
            Assert.Equal("", s.loginView.passwordIF.text);
        }

        [Fact]
        public void StartButtonPlaysTheIntroAndLoadsMainOnce()
        {
            int mainBuilds = 0;
            // Counts how often Main is built, so a second load would show up as 2.
            Stubs.Scenes.Register("Main", () => mainBuilds++);
            var s = StartScene.Load(false);
            Stubs.Player.Step();
            // One click switches from the loop video to the intro, shows the trail, starts the
            // timeline and stops the camera rocker. It also sets isLoading right away, before any
            // frame runs.
            Stubs.UI.Click(s.startView.startBtn);
            Assert.True(s.startView.startVideo.activeSelf);
            Assert.False(s.startView.loopVideo.activeSelf);
            Assert.True(s.startView.trailGo.activeSelf);
            Assert.Equal(PlayState.Playing, s.director.state);
            Assert.False(s.camera.GetComponent<CameraRocker>().enabled);
            Assert.True(SceneLoader.isLoading);
            Stubs.Player.Step();
            // The loading view appears only on the next frame.
            Assert.True(s.loadingView.gameObject.activeSelf);

            // A second click during the load must reuse the pending operation and not queue
            // another one.
            var pending = SceneLoader.pendingOperation;
            Stubs.UI.Click(s.startView.startBtn);
            Assert.Same(pending, SceneLoader.pendingOperation);
            Assert.Single(SceneLoader.outstandingOperations);
            Stubs.Player.Run(1f);
            // Main is not active after 1 s, because the intro holds the switch back, but it must
            // arrive within the next 3 s.
            Assert.False(MainLoaded());
            Assert.True(Stubs.Player.RunUntil(MainLoaded, 3f));
            Assert.True(s.gameManager != null);
            Stubs.Player.Step();
            // isLoading clears one frame after Main becomes active.
            Assert.False(SceneLoader.isLoading);
            Assert.Equal(1, mainBuilds);
        }

        [Fact]
        public void OfflineRegisterThenLogIn()
        {
            var s = StartScene.Load(false);
            var login = s.loginView;
            Stubs.Player.Step();
            // With both fields empty, clicking login shows no error.
            Stubs.UI.Click(login.loginButton);
            Assert.False(login.loginError.gameObject.activeSelf);

            Stubs.UI.Type(login.usernameIF, "pilot");
            Stubs.UI.Type(login.passwordIF, "secret");
            Stubs.UI.Click(login.loginButton);
            // An unknown name offline shows the not-registered text.
            Assert.True(login.loginError.gameObject.activeSelf);
            Assert.Equal("未注册", login.loginError.text);

            Stubs.UI.Click(login.registerButton);
            Stubs.Player.Step();
            var register = s.registerView;
            Assert.True(register.gameObject.activeSelf);
            // The register dialog takes over the username typed on the login view and keeps the
            // activation-code row hidden.
            Assert.Equal("pilot", register.usernameIF.text);
            Assert.False(register.activeCodeGO.activeSelf);
            Stubs.UI.Type(register.verificationCodeIF, "12345");
            Stubs.UI.Click(register.confirmBtn);
            // A five-digit code gives the wrong-code text. The six-digit codes typed in these
            // tests are accepted.
            Assert.Equal("验证码错误", register.registerError.text);
            Stubs.UI.Type(register.verificationCodeIF, "123456");
            Stubs.UI.Click(register.confirmBtn);
            // Confirming closes the dialog and goes straight on to Main, with no separate login.
            Assert.False(register.gameObject.activeSelf);
            Assert.True(Stubs.Player.RunUntil(MainLoaded, 4f));

            Stubs.Player.Reset();
            GameState.Reset();
            s = StartScene.Load(false);
            login = s.loginView;
            Stubs.Player.Step();
            // The account registered before the reset is remembered offline, and its name is
            // prefilled.
            Assert.Equal("pilot", login.usernameIF.text);
            Stubs.UI.Type(login.passwordIF, "wrong");
            Stubs.UI.Click(login.loginButton);
            Assert.Equal("密码错误", login.loginError.text);
            Stubs.UI.Type(login.passwordIF, "s");
            // Typing again after a wrong password hides the error.
            Assert.False(login.loginError.gameObject.activeSelf);

            Stubs.UI.Click(login.passwordCharToggle);
            // The eye toggle switches the field between Standard and Password each time it is
            // clicked.
            Assert.Equal(InputField.ContentType.Standard, login.passwordIF.contentType);
            Stubs.UI.Click(login.passwordCharToggle);
            Assert.Equal(InputField.ContentType.Password, login.passwordIF.contentType);

            Stubs.UI.Type(login.passwordIF, "secret");
            Stubs.UI.Click(login.loginButton);
            // HasLogin is set synchronously by the click, before Main finishes loading.
            Assert.True(GameManager.HasLogin);
            Assert.True(Stubs.Player.RunUntil(MainLoaded, 4f));
        }

        [Fact]
        public void OfflineRegisterFromTheButtonStoresTheDialogsAccount()
        {
            // Here the login fields stay empty, so the account comes only from what is typed into
            // the dialog. The later login proves that this account is the one stored.
            var s = StartScene.Load(false);
            Stubs.Player.Step();
            Stubs.UI.Click(s.loginView.registerButton);
            Stubs.Player.Step();
            var register = s.registerView;
            Stubs.UI.Type(register.usernameIF, "swift.falcon");
            Stubs.UI.Type(register.passwordIF, "wing-span9");
            Stubs.UI.Type(register.verificationCodeIF, "784512");
            Stubs.UI.Click(register.confirmBtn);
            Assert.True(Stubs.Player.RunUntil(MainLoaded, 4f));
            NoExceptions();

            Stubs.Player.Reset();
            GameState.Reset();
            s = StartScene.Load(false);
            Stubs.Player.Step();
            Assert.Equal("swift.falcon", s.loginView.usernameIF.text);
            Stubs.UI.Type(s.loginView.passwordIF, "wing-span9");
            Stubs.UI.Click(s.loginView.loginButton);
            Assert.True(GameManager.HasLogin);
        }

        [Fact]
        public void OfflineSendCooldownEndsAfterTheDialogIsClosedAndReopened()
        {
            var s = StartScene.Load(false);
            Stubs.Player.Step();
            // The same steps run for the register dialog and the reset-password dialog.
            foreach (var (open, send, cancel) in new[] {
                (s.loginView.registerButton, s.registerView.sendBtn, s.registerView.cancelButton),
                (s.loginView.ResetButton, s.resetPwdView.sendBtn, s.resetPwdView.cancelButton) })
            {
                Stubs.UI.Click(open);
                Stubs.Player.Step();
                // Sending starts the cooldown. The dialog is closed after 1 s and reopened, and
                // after 61 s more the send button must work again, so closing the dialog does not
                // freeze the countdown.
                Stubs.UI.Click(send);
                Stubs.Player.Run(1f);
                Stubs.UI.Click(cancel);
                Stubs.UI.Click(open);
                Stubs.Player.Run(61f);
                Assert.True(send.interactable);
                Stubs.UI.Click(cancel);
            }
            // Once the cooldown ends, both send labels are back to their idle text.
            Assert.Equal("发送验证码", s.registerView.sendBtnLabel.text);
            Assert.Equal("发送验证码", s.resetPwdView.sendBtnLabel.text);
        }

        [Fact]
        public void ExitAsksFirstThenQuits()
        {
            var s = StartScene.Load(false);
            Stubs.Player.Step();
            // Exit opens a confirmation toast first. Cancel hides it and no quit is requested.
            Stubs.UI.Click(s.loginView.exitBtn);
            Stubs.Player.Run(0.5f);
            Assert.True(s.toastView.gameObject.activeSelf);
            Stubs.UI.Click(s.toastView.cancelButton);
            Stubs.Player.Run(0.5f);
            Assert.False(s.toastView.gameObject.activeSelf);
            Assert.False(Stubs.Player.QuitRequested);

            Stubs.UI.Click(s.loginView.exitBtn);
            Stubs.Player.Run(0.5f);
            Stubs.UI.Click(s.toastView.cancelButton);
            Stubs.Player.Run(0.1f);
            Stubs.UI.Click(s.loginView.exitBtn); // reopened while it is still closing
            Stubs.Player.Run(0.5f);
            // When the toast is reopened during its closing fade, it must end fully shown at alpha
            // 1 rather than being hidden by the earlier close.
            Assert.True(s.toastView.gameObject.activeSelf);
            Assert.Equal(1f, s.toastView.canvasGroup.alpha);

            Stubs.UI.Click(s.loginView.exitBtn);
            Stubs.Player.Run(0.5f);
            // Only the confirm button requests the quit.
            Stubs.UI.Click(s.toastView.confirmButton);
            Stubs.Player.Run(0.5f);
            Assert.True(Stubs.Player.QuitRequested);
        }
    }
}
