/*
 * Turns "--name=value" command-line arguments into fields of an Options object. Parse tries each
 * known prefix in turn and lets GetArg write the value straight into the matching field by ref.
 * Unknown arguments are ignored, and a repeated option keeps its last value. GetArg takes a value
 * as it stands or, when it begins with a double quote, unquoted with doubled quotes collapsed.
 */
using PwdMgrWebviewCore;
using System;
using System.Linq;
using System.Text;

namespace PwdMgrWebview2
{
    class OptionCtrl
    {
        public static bool Parse(string[] args, Options options)
        {
            foreach (var arg in args)
            {
                // The branches have empty bodies because both the match and the store happen
                // inside GetArg; the first prefix that matches ends the chain.
                if (GetArg("--session-id=", arg, ref options.SessionId))
                {
                }
                else if (GetArg("--onegate-session-id=", arg, ref options.OneGateSessionId))
                {
                }
                else if (GetArg("--base-url=", arg, ref options.BaseUrl))
                {
                }
                else if (GetArg("--saml-binding=", arg, ref options.SamlBinding))
                {
                }
                else if (GetArg("--saml-entity-id=", arg, ref options.SamlEntityId))
                {
                }
                else if (GetArg("--saml-request=", arg, ref options.SamlRequest))
                {
                }
                else if (GetArg("--saml-url=", arg, ref options.SamlUrl))
                {
                }
                else if (GetArg("--client-cert-hash=", arg, ref options.ClientCertificateHash))
                {
                }
                else if (GetArg("--desktopsso-auth-method=", arg, ref options.DesktopSsoAuthMethod))
                {
                }
                else if (GetArg("--desktopsso-userid=", arg, ref options.DesktopSsoUserId))
                {
                }
                else if (GetArg("--desktopsso-apid=", arg, ref options.DesktopSsoApid))
                {
                }
            }
            return true;
        }

        private static bool GetArg(string name, string value, ref string set)
        {
            try
            {
                if (value.StartsWith(name) == false)
                {
                    return false;
                }
                // "--base-url=" on its own gives an empty string, not null.
                if (value.Length - name.Length == 0)
                {
                    set = String.Empty;
                    return true;
                }
                if (value.ElementAt(name.Length) != ESCAPE_STRING)
                {
                    set = value.Substring(name.Length);
                    return true;
                }

                // In the quoted form the opening quote is skipped, a pair of quotes yields one
                // quote, a final quote is dropped and a lone quote elsewhere is kept. For example,
                // --base-url="a""b" yields a"b.
                int index = name.Length + 1;
                StringBuilder sb = new StringBuilder();
                for (; index < value.Length; index++)
                {
                    char c = value[index];
                    if (c == ESCAPE_STRING)
                    {
                        if (index + 1 == value.Length)
                        {
                            continue;
                        }
                        if (value[index + 1] == ESCAPE_STRING)
                        {
                            index++;
                        }
                    }
                    sb.Append(c);
                }
                set = sb.ToString();
                return true;
            }
            catch
            {
                // Any exception still counts as a match and leaves the field empty.
                set = String.Empty;
                return true;
            }
        }

        private static char ESCAPE_STRING = '\"';
    }
}
