// Stand-in for the game's backend: the EVRENO user profile by activation code, holding the assessment (flight data) report.
using System.Collections.Generic;

namespace Server
{
    public sealed partial class BackendServer
    {
        private readonly Dictionary<string, string> _assessments = new Dictionary<string, string>();

        /// <summary>The test's own call: an activated EVRENO code with its stored assessment report (null for none).</summary>
        public void SeedEvrenoUser(string activeCode, string assessmentData = null)
        {
            lock (_gate) _assessments[activeCode] = assessmentData;
        }

        /// <summary>The test's own look: the assessment report stored for a code.</summary>
        public string AssessmentData(string activeCode)
        {
            lock (_gate) return _assessments.TryGetValue(activeCode, out var data) ? data : null;
        }

        /// <summary>Only a code the server knows as activated has a profile.</summary>
        private string ActiveCode(Call c)
        {
            var code = c.Text("activeCode");
            if (string.IsNullOrEmpty(code) || !_assessments.ContainsKey(code)) throw CodeRefused();
            return code;
        }

        private void AddEvrenoUserInfoRoutes()
        {
            Route("GET EvrenoUserInfo/Get", c =>
            {
                var code = ActiveCode(c);
                return new { activeCode = code, AssessmentData = _assessments[code] };
            });
            Route("POST EvrenoUserInfo/SaveAssessmentData", c =>
            {
                _assessments[ActiveCode(c)] = c.Text("AssessmentData");
                return null;
            });
        }
    }
}
