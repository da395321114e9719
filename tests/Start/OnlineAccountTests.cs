/*
 * Runs the start scene against a local backend made in DataDir for each test and disposed after
 * it. The tests cover the host program's startup line, and login routing for unknown,
 * wrong-password, inactive and active accounts. They also cover registration codes with the resend
 * countdown, password reset, and logout on exit. UI is driven through Stubs.UI, and frames are
 * advanced with Stubs.Player until a condition holds or a time limit passes.
 */
using System.Linq;
using Drone;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Start
{
    public class OnlineAccountTests : GameTest
    {
        private readonly Backend _backend;

        public OnlineAccountTests() { _backend = new Backend(DataDir); }

        public override void Dispose()
        {
            // The base teardown runs before the backend is disposed.
            base.Dispose();
            _backend.Dispose();
        }

        private static bool MainLoaded() => SceneManager.GetActiveScene().name == "Main";

        private static StartScene Open()
        {
            // One step follows the load so the start scene's views have run a frame before any
            // input.
            var s = StartScene.Load(true);
            Stubs.Player.Step();
            return s;
        }

        private static void LogIn(StartScene s, string user, string password)
        {
            Stubs.UI.Type(s.loginView.usernameIF, user);
            Stubs.UI.Type(s.loginView.passwordIF, password);
            Stubs.UI.Click(s.loginView.loginButton);
        }

        [Fact]
        public void HostSaysOnceTheStartSceneIsUp()
        {
            // Console output is captured for the duration of Main and restored in the finally
            // block.
            var output = new System.IO.StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            // The hook calls Application.Quit on the first scene load, which is what lets Main
            // return here.
            SceneManager.sceneLoaded += QuitOnLoad;
            try
            {
                Program.Main(new string[0]);
            }
            finally
            {
                SceneManager.sceneLoaded -= QuitOnLoad;
                System.Console.SetOut(console);
                Stubs.Log.Echo = false;
            }
            // The URL's trailing slash is trimmed and one is added back, so the expected text
            // matches whether or not Url ends in a slash.
            Assert.Contains("Start scene up, online: server " + _backend.Server.Url.TrimEnd('/') + "/; Ctrl+C quits", output.ToString());
        }

        private static void QuitOnLoad(Scene scene, LoadSceneMode mode) => Application.Quit();

        [Fact]
        public void LoginRoutesEachAccountState()
        {
            _backend.Server.SeedAccount("idle@x.com", "pw", active: false);
            _backend.Server.SeedAccount("ace@x.com", "pw", active: true);
            _backend.Server.SeedScore("ace@x.com", 1, 42.5f);
            var s = Open();

            // An unknown account is sent to registration with the typed name copied across; cancel
            // returns to the login view.
            LogIn(s, "nobody@x.com", "pw");
            Assert.True(Stubs.Player.RunUntil(() => s.registerView.gameObject.activeSelf, 5));
            Stubs.Player.Step();
            Assert.Equal("nobody@x.com", s.registerView.usernameIF.text);
            Stubs.UI.Click(s.registerView.cancelButton);

            // A wrong password keeps the login view and shows its error.
            LogIn(s, "ace@x.com", "bad");
            Assert.True(Stubs.Player.RunUntil(() => s.loginView.loginError.gameObject.activeSelf, 5));
            Assert.Equal("密码错误", s.loginView.loginError.text);

            // An inactive account opens the activation view without loading a scene; an invalid
            // code shows an error and the view stays open.
            LogIn(s, "idle@x.com", "pw");
            Assert.True(Stubs.Player.RunUntil(() => s.userActiveView.gameObject.activeSelf, 5));
            Stubs.Player.Step();
            Assert.False(SceneLoader.isLoading);
            Stubs.UI.Type(s.userActiveView.activeCodeIF, "ANY-CODE-1234");
            Stubs.UI.Click(s.userActiveView.confirmBtn);
            Assert.True(Stubs.Player.RunUntil(() => s.userActiveView.activeError.gameObject.activeSelf, 5));
            Assert.Equal("激活码无效", s.userActiveView.activeError.text);
            Assert.True(s.userActiveView.gameObject.activeSelf);

            // An active account loads Main, sets the token, and fetches scores and maps; map id 1
            // has the seeded best score of 42.5, and one map is left out of MapDatas.
            LogIn(s, "ace@x.com", "pw");
            Assert.True(Stubs.Player.RunUntil(MainLoaded, 8));
            Assert.True(GameManager.HasLogin);
            Assert.NotNull(RequestConfig.Token);
            Assert.True(Stubs.Player.RunUntil(() => UserCenter.Instance.Scores != null && GameManager.MapDatas.Count > 0, 5));
            Assert.True(UserCenter.Instance.TryGetScore(1, out var best));
            Assert.Equal(42.5f, best.score);
            Assert.Equal(6, GameManager.GetMapId("火星基地"));
            Assert.Equal(GameManager.AllMapDatas.Count - 1, GameManager.MapDatas.Count);
        }

        [Fact]
        public void RegisterSendsACodeCountsDownAndIsRefused()
        {
            var s = Open();
            LogIn(s, "new@x.com", "pw");
            Assert.True(Stubs.Player.RunUntil(() => s.registerView.gameObject.activeSelf, 5));
            Stubs.Player.Step();
            var r = s.registerView;
            // The register view shows the activation code field along with the verification code.
            Assert.True(r.activeCodeGO.activeSelf);
            Stubs.UI.Click(r.sendBtn);
            // Sending disables the button until the countdown ends, and the backend records a
            // six-digit code for registration.
            Assert.True(Stubs.Player.RunUntil(() => !r.sendBtn.interactable, 5));
            var code = _backend.Server.SentCode("new@x.com", "REGISTER");
            Assert.Matches("^[0-9]{6}$", code);
            Stubs.Player.Run(1.6f);
            Assert.Equal("59 s", r.sendBtnLabel.text);

            Stubs.UI.Type(r.verificationCodeIF, code);
            Stubs.UI.Click(r.confirmBtn);
            // With the activation code still empty, the form is refused locally: no frame runs,
            // and confirm stays clickable.
            Assert.Equal("验证码或注册码不能为空", r.registerError.text);
            Assert.True(r.confirmBtn.interactable);
            Stubs.UI.Type(r.activeCodeIF, "0123456789ABCDEF0123456789ABCDEF");
            Stubs.UI.Click(r.confirmBtn);
            // With both codes filled in, confirm is disabled while the request runs and enabled
            // again once the server refuses it.
            Assert.False(r.confirmBtn.interactable);
            Assert.True(Stubs.Player.RunUntil(() => r.registerError.gameObject.activeSelf, 5));
            Assert.Equal("激活码无效", r.registerError.text);
            Assert.True(r.confirmBtn.interactable);
            Assert.True(r.gameObject.activeSelf);

            // After the 60 s countdown the label goes back to its idle text and the button can
            // send again.
            Stubs.Player.Run(60f);
            Assert.Equal("发送验证码", r.sendBtnLabel.text);
            Assert.True(r.sendBtn.interactable);
        }

        [Fact]
        public void ResetPasswordWithTheSentCodeThenLogIn()
        {
            _backend.Server.SeedAccount("amy@x.com", "old", active: true);
            var s = Open();
            Stubs.UI.Type(s.loginView.usernameIF, "amy@x.com");
            // The reset view opens with the typed username copied into it.
            Stubs.UI.Click(s.loginView.ResetButton);
            var reset = s.resetPwdView;
            Assert.True(reset.gameObject.activeSelf);
            Stubs.Player.Step();
            Assert.Equal("amy@x.com", reset.usernameCodeIF.text);
            Stubs.UI.Click(reset.sendBtn);
            Assert.True(Stubs.Player.RunUntil(() => _backend.Server.SentCode("amy@x.com", "RESET_PASSWORD") != null, 5));
            Stubs.UI.Type(reset.passwordCodeIF, "new-pw");
            // Picks a code that cannot match the sent one: 111111 if the sent code is 000000,
            // otherwise 000000.
            Stubs.UI.Type(reset.verificationCodeIF, "000000" == _backend.Server.SentCode("amy@x.com", "RESET_PASSWORD") ? "111111" : "000000");
            Stubs.UI.Click(reset.confirmBtn);
            Assert.True(Stubs.Player.RunUntil(() => reset.registerError.gameObject.activeSelf, 5));
            Assert.Equal("验证码错误", reset.registerError.text);
            // The real code closes the reset view, after which the new password logs in.
            Stubs.UI.Type(reset.verificationCodeIF, _backend.Server.SentCode("amy@x.com", "RESET_PASSWORD"));
            Stubs.UI.Click(reset.confirmBtn);
            Assert.True(Stubs.Player.RunUntil(() => !reset.gameObject.activeSelf, 5));

            LogIn(s, "amy@x.com", "new-pw");
            Assert.True(Stubs.Player.RunUntil(MainLoaded, 8));
        }

        [Fact]
        public void ExitDuringTheIntroLogsOutThenQuits()
        {
            _backend.Server.SeedAccount("ace@x.com", "pw", active: true);
            var s = Open();
            LogIn(s, "ace@x.com", "pw");
            Assert.True(Stubs.Player.RunUntil(() => GameManager.HasLogin, 5));
            var token = RequestConfig.Token;
            // Exit asks for confirmation; after half a second the toast is confirmed, the app
            // requests quit and the local token is cleared.
            Stubs.UI.Click(s.loginView.exitBtn);
            Stubs.Player.Run(0.5f);
            Stubs.UI.Click(s.toastView.confirmButton);
            Assert.True(Stubs.Player.RunUntil(() => Stubs.Player.QuitRequested, 5));
            Assert.Null(RequestConfig.Token);
            // The old token now gets code 401 from the backend, which shows that the logout
            // reached the server.
            var refused = new System.Net.Http.HttpClient();
            refused.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            var body = refused.GetStringAsync(_backend.Server.Url + "score/user").Result;
            Assert.Contains("\"code\":401", body);
        }
    }
}
