// Stand-in for the game's backend: accounts, verification codes and activation. Every activation code is refused; an active account, or one with VR bound, exists only when a test seeds one.
using System;
using System.Collections.Generic;

namespace Server
{
    public sealed partial class BackendServer
    {
        public sealed class Account
        {
            public int userId;
            public string username, password, name, mail, region;
            public bool active, admin, vrBound;
        }

        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<(string mail, string type), string> _codes = new Dictionary<(string, string), string>();
        private readonly Random _random = new Random();
        private int _nextUserId = 1;

        /// <summary>The test's own call: creates an account (active or not) as if it had been registered and activated.</summary>
        public void SeedAccount(string username, string password, bool active, string region = "北京市", bool admin = false)
        {
            lock (_gate)
                _accounts[username] = new Account
                {
                    userId = _nextUserId++, username = username, password = password, name = username,
                    mail = username, region = region, active = active, admin = admin
                };
        }

        /// <summary>The test's own call: marks the account's VR as bound and in force, as if a VR code had been activated for it.</summary>
        public void SeedVrBinding(string username)
        {
            lock (_gate) _accounts[username].vrBound = true;
        }

        /// <summary>The test's own call: the last verification code sent to the address for the purpose.</summary>
        public string SentCode(string mail, string type)
        {
            lock (_gate) return _codes.TryGetValue((mail, type), out var code) ? code : null;
        }

        private static object UserInfo(Account a) => new
        {
            a.userId, a.active, activeCode = "", activeCodeExpireTime = (string)null, authType = a.admin ? "admin" : "EMAIL",
            activeFlag = a.active ? 1 : 0, a.name, a.mail, phone = (string)null, a.region
        };

        private object Login(Account a)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = a.username;
            return new { loginUserInfo = UserInfo(a), token };
        }

        private void CheckCode(string mail, string type, string code)
        {
            if (string.IsNullOrEmpty(code) || !_codes.TryGetValue((mail, type), out var sent) || sent != code)
                throw new Refusal(1003, "验证码错误");
            _codes.Remove((mail, type));
        }

        private static Refusal CodeRefused() => new Refusal(1004, "激活码无效");

        private void AddAccountRoutes()
        {
            Route("POST user/login", c =>
            {
                if (!_accounts.TryGetValue(c.Text("username") ?? "", out var a)) throw new Refusal(1001, "用户未注册");
                if (a.password != c.Text("password")) throw new Refusal(1002, "密码错误");
                return Login(a);
            });
            Route("POST user/send-code", c =>
            {
                var mail = c.Text("mail");
                var type = c.Text("type");
                if (string.IsNullOrEmpty(mail)) throw new Refusal(1006, "邮箱不能为空");
                if (type == "RESET_PASSWORD" && !_accounts.ContainsKey(mail)) throw new Refusal(1001, "用户未注册");
                if (type == "REGISTER" && _accounts.ContainsKey(mail)) throw new Refusal(1007, "用户已注册");
                _codes[(mail, type)] = _random.Next(0, 1000000).ToString("D6");
                return null;
            });
            Route("POST user/register", c =>
            {
                var username = c.Text("username") ?? "";
                if (_accounts.ContainsKey(username)) throw new Refusal(1007, "用户已注册");
                CheckCode(username, "REGISTER", c.Text("verificationCode"));
                throw CodeRefused();
            });
            Route("POST user/reset-password", c =>
            {
                var username = c.Text("username") ?? "";
                if (!_accounts.TryGetValue(username, out var a)) throw new Refusal(1001, "用户未注册");
                if (string.IsNullOrEmpty(c.Text("password"))) throw new Refusal(1008, "密码不能为空");
                CheckCode(username, "RESET_PASSWORD", c.Text("verificationCode"));
                a.password = c.Text("password");
                return null;
            });
            Route("POST user/active", c =>
            {
                Caller(c);
                throw CodeRefused();
            });
            Route("POST user/logout", c =>
            {
                Caller(c);
                foreach (var token in new List<string>(_tokens.Keys))
                    if (_tokens[token] == c.Account) _tokens.Remove(token);
                return null;
            });
            Route("POST user/region", c =>
            {
                var region = c.Text("region");
                if (string.IsNullOrEmpty(region)) throw new Refusal(1009, "地区不能为空");
                Caller(c).region = region;
                return null;
            });
            Route("POST user/name", c =>
            {
                var name = c.Text("name");
                if (string.IsNullOrWhiteSpace(name)) throw new Refusal(1010, "用户名不能为空");
                Caller(c).name = name;
                return null;
            });

            Route("POST evreno/activate", c => throw CodeRefused());
            Route("POST evreno/binding-status", c => new { activeCode = (string)null, isBound = false, bindTime = (string)null });
            Route("POST evreno/deactivate", c => throw new Refusal(1005, "该机器未激活"));
            Route("POST vr/activate", c =>
            {
                Caller(c);
                throw CodeRefused();
            });
            Route("POST vr/binding-status", c =>
            {
                var a = Caller(c);
                return new
                {
                    userId = (long)a.userId, activeCode = "", isBound = a.vrBound, active = a.vrBound, status = a.vrBound ? "BOUND" : "NOT_BOUND",
                    period = (string)null, activeTime = (string)null, expireTime = (string)null
                };
            });
        }
    }
}
