/*
 * Reads and marks input fields in other applications' windows. Public entries turn a window or a
 * screen point into Field records through GetFields, GetWin32Fields or GetFieldFromPoint, convert
 * them to AppSso steps with ToParam, and return JSON through JsonHelper. FindAutoInputTargetWindow
 * searches the top-level windows using the same text matching (Matches) that an entry's condition
 * selects. DrawRectangle paints straight onto the screen and records each frame, padded, in
 * drawnRects under drawLock. ClearRectangles takes and empties that list and repaints those areas,
 * so it has to be called to remove the frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Automation;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Utilities;
using static PwdMgrSettings.Pages.SsoApp.WindowSearch.NativesUser32;

namespace PwdMgrSettings.Pages.SsoApp.WindowSearch
{
    /// <summary>
    /// Inspection of other applications' windows for the app sign-on pages: reads a window's input
    /// fields into an AppSso definition (JSON as InepectData/AppSso read it), finds the window an
    /// entry applies to, and draws outline rectangles on the screen.
    /// Windows applications (WINDOW, EXTERNAL_APP, CONTROL) are read as Win32 child windows, whose
    /// target is the control id; the other types are read through UI Automation, where the target
    /// is the AutomationId (ADDRESS) or, for built-in rules such as the Windows security dialog,
    /// the field's number among the dialog's edit fields.
    /// </summary>
    internal static class Natives
    {
        /// <summary>
        /// A field read either from Win32 or from UI Automation. Target is the string a step stores
        /// to find the field again.
        /// </summary>
        private class Field
        {
            public string Target = string.Empty;
            public int CtrlId;
            public bool IsPassword;
            public RECT Rect;
            public string Text = string.Empty;
        }

        /// <summary>
        /// Guards drawnRects, which holds each drawn frame until ClearRectangles repaints it.
        /// </summary>
        private static readonly object drawLock = new();
        private static readonly List<RECT> drawnRects = new();

        private static bool IsWin32Type(AppSsoData.SETTING_TYPE type)
        {
            return type == AppSsoData.SETTING_TYPE.WINDOW || type == AppSsoData.SETTING_TYPE.EXTERNAL_APP
                || type == AppSsoData.SETTING_TYPE.CONTROL;
        }

        /// <summary>
        /// These types identify a field by its position among the window's edit fields, not by an
        /// id.
        /// </summary>
        private static bool IsIndexType(AppSsoData.SETTING_TYPE type)
        {
            return type == AppSsoData.SETTING_TYPE.BUILT_IN_RULE || type == AppSsoData.SETTING_TYPE.SSO_APP;
        }

        /// <summary>
        /// Inspects a window picked by the user, choosing the type from what the window holds:
        /// Win32 edit fields make it a Windows application, a credential dialog a built-in rule,
        /// anything else a UI Automation application.
        /// </summary>
        public static string InspectApplication(IntPtr hWnd, string settingJson)
        {
            // Used when the window has no Win32 edit fields and is not a credential dialog.
            AppSsoData.SETTING_TYPE type = AppSsoData.SETTING_TYPE.ADDRESS;
            // Win32 edit fields are checked first, so a credential dialog built from Win32 edits
            // is treated as WINDOW.
            if (GetWin32Fields(hWnd).Count > 0)
            {
                type = AppSsoData.SETTING_TYPE.WINDOW;
            }
            else if (GetClassName(hWnd).StartsWith("Credential Dialog", StringComparison.OrdinalIgnoreCase))
            {
                type = AppSsoData.SETTING_TYPE.BUILT_IN_RULE;
            }
            return InspectApplicationByType(hWnd, settingJson, (int)type);
        }

        public static string InspectApplicationByType(IntPtr hWnd, string settingJson, int type)
        {
            var result = new InepectData();
            try
            {
                // An invalid handle gives JSON with only Error set, not an exception.
                if (!IsWindow(hWnd))
                {
                    result.Error = Properties.Resources.RsStrErrorMsgWindowNotFound;
                    return JsonHelper.Serialize(result);
                }
                var settingType = (AppSsoData.SETTING_TYPE)type;
                string title = GetText(hWnd);
                var sso = new AppSso
                {
                    Enabled = true,
                    Name = title,
                    Settings = new AppSso.Setting
                    {
                        Type = type,
                        Title = title,
                        proc_name = GetProcessName(hWnd),
                        Condition = (int)AppSsoData.SETTIONG_CONDITION.SAME,
                    },
                };
                // WINDOW and EXTERNAL_APP entries get no subtitle; every other type reads one from
                // the window's texts.
                if (settingType != AppSsoData.SETTING_TYPE.WINDOW && settingType != AppSsoData.SETTING_TYPE.EXTERNAL_APP)
                {
                    sso.Settings.sub_title = FindSubTitle(hWnd, settingJson);
                }

                var fields = GetFields(hWnd, settingType);
                // -1 when no field is a password. Then i never equals -2, and no step becomes a
                // user name. Example: fields [edit, edit, password] give firstPassword 2, so step
                // 2 becomes the user name.
                int firstPassword = fields.FindIndex(f => f.IsPassword);
                for (int i = 0; i < fields.Count; i++)
                {
                    // Step ids are 1-based and follow field order.
                    var param = ToParam(fields[i], i + 1);
                    // The field right before the first password field is taken as the user name.
                    if (i == firstPassword - 1)
                    {
                        param.Action = (int)SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_USRNAME;
                    }
                    sso.Params.Add(param);
                }
                result.Sso = sso;
            }
            catch (Exception e)
            {
                // Any failure during inspection comes back as Error with no Sso.
                result.Sso = null;
                result.Error = e.Message;
            }
            return JsonHelper.Serialize(result);
        }

        /// <summary>
        /// The step for the field under a screen point (the advanced view's picker), as AppSso.Param
        /// JSON; empty when no field is there.
        /// </summary>
        public static string InspectWindowFromPoint(int type, int x, int y)
        {
            try
            {
                var field = GetFieldFromPoint((AppSsoData.SETTING_TYPE)type, x, y);
                if (field == null)
                {
                    return string.Empty;
                }
                // Id 0 marks a step not yet placed in an entry. The value is cleared, so no text
                // read from the screen goes into the step.
                var param = ToParam(field, 0);
                param.Value = string.Empty;
                return JsonHelper.Serialize(param);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, nameof(InspectWindowFromPoint));
                return string.Empty;
            }
        }

        public static bool GetInfoFromPoint(int type, int x, int y, ref int left, ref int top, ref int right, ref int bottom, out string value)
        {
            value = string.Empty;
            try
            {
                // anyElement also accepts controls that are not edit fields, so any element can be
                // outlined and its text read.
                var field = GetFieldFromPoint((AppSsoData.SETTING_TYPE)type, x, y, anyElement: true);
                if (field == null)
                {
                    return false;
                }
                (left, top, right, bottom) = (field.Rect.Left, field.Rect.Top, field.Rect.Right, field.Rect.Bottom);
                value = field.Text;
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, nameof(GetInfoFromPoint));
                return false;
            }
        }

        /// <summary>
        /// The rectangle (left, top, right, bottom) of the element under a point.
        /// </summary>
        public static bool GetWindowRectFromPoint(int type, int x, int y, ref int left, ref int top, ref int right, ref int bottom)
        {
            return GetInfoFromPoint(type, x, y, ref left, ref top, ref right, ref bottom, out _);
        }

        /// <summary>
        /// The first visible top-level window that the entry (AppSso JSON) applies to: its title,
        /// process name and subtitle as the entry's condition says; IntPtr.Zero when none.
        /// </summary>
        public static IntPtr FindAutoInputTargetWindow(string ssoJson)
        {
            // Empty JSON, JSON that deserialises to null, or JSON without Settings finds nothing.
            AppSso? sso = string.IsNullOrEmpty(ssoJson) ? null : JsonHelper.Deserialize<AppSso>(ssoJson);
            if (sso?.Settings == null)
            {
                return IntPtr.Zero;
            }
            var settings = sso.Settings.ParseToAppSsoData();
            IntPtr found = IntPtr.Zero;
            // Returning true moves on to the next window; returning false stops the enumeration at
            // the first match.
            EnumWindows((hWnd, _) =>
            {
                if (!IsWindowVisible(hWnd) || !Matches(GetText(hWnd), settings.title, settings.condition))
                {
                    return true;
                }
                // Process names are compared without extension or case, so "App.exe" and "app"
                // match.
                if (!string.IsNullOrEmpty(settings.proc_name)
                    && !string.Equals(System.IO.Path.GetFileNameWithoutExtension(GetProcessName(hWnd)),
                        System.IO.Path.GetFileNameWithoutExtension(settings.proc_name), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                // The subtitle passes if any text of the window or its elements matches. This
                // search runs only for windows that already passed the title and process checks.
                if (!string.IsNullOrEmpty(settings.subtitle)
                    && !GetTexts(hWnd).Any(t => Matches(t, settings.subtitle, settings.condition)))
                {
                    return true;
                }
                found = hWnd;
                return false;
            }, IntPtr.Zero);
            return found;
        }

        /// <summary>
        /// Outlines the field of step `index` of the entry (AppSso JSON) inside the window.
        /// </summary>
        public static void DrawTargetRectangle(string ssoJson, IntPtr hWnd, int index)
        {
            try
            {
                var sso = JsonHelper.Deserialize<AppSso>(ssoJson);
                // A negative or too-large index, or JSON without settings, draws nothing.
                if (sso?.Settings == null || index < 0 || sso.Params.Count <= index)
                {
                    return;
                }
                var type = (AppSsoData.SETTING_TYPE)sso.Settings.Type;
                var param = sso.Params[index];
                // Targets are compared as strings, so for controls the numeric CtrlId is turned
                // into text first.
                string target = type == AppSsoData.SETTING_TYPE.CONTROL ? param.CtrlId.ToString() : param.Target;
                // Only the first field with that target is outlined.
                var field = GetFields(hWnd, type).FirstOrDefault(f => f.Target == target);
                if (field != null)
                {
                    DrawRectangle(field.Rect.Left, field.Rect.Top, field.Rect.Right, field.Rect.Bottom);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, nameof(DrawTargetRectangle));
            }
        }

        /// <summary>
        /// Draws a red frame straight on the screen; ClearRectangles has the windows below repaint.
        /// </summary>
        public static void DrawRectangle(int left, int top, int right, int bottom)
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            if (hdc == IntPtr.Zero)
            {
                return;
            }
            // A solid pen 3 pixels wide; 0x000000FF is red in a COLORREF, whose low byte is red.
            IntPtr pen = CreatePen(0, 3, 0x000000FF);
            IntPtr oldPen = SelectObject(hdc, pen);
            // Leaves the inside unfilled, so the field under the frame stays visible.
            IntPtr oldBrush = SelectObject(hdc, GetStockObject(5)); // NULL_BRUSH
            GdiRectangle(hdc, left, top, right, bottom);
            // The previous brush and pen are put back before the pen is deleted and the device
            // context released.
            SelectObject(hdc, oldBrush);
            SelectObject(hdc, oldPen);
            DeleteObject(pen);
            ReleaseDC(IntPtr.Zero, hdc);
            lock (drawLock)
            {
                // Padded by 4 pixels on each side so that the later repaint also covers the pen's
                // width at the edges.
                drawnRects.Add(new RECT { Left = left - 4, Top = top - 4, Right = right + 4, Bottom = bottom + 4 });
            }
        }

        public static void ClearRectangles()
        {
            RECT[] rects;
            lock (drawLock)
            {
                // Copied and emptied under the lock; the repaints then run outside it.
                rects = drawnRects.ToArray();
                drawnRects.Clear();
            }
            foreach (var rect in rects)
            {
                var r = rect;
                // With no window given, the rectangle is invalidated in screen coordinates, so the
                // windows below repaint over the frame.
                RedrawWindow(IntPtr.Zero, ref r, IntPtr.Zero, RDW_INVALIDATE | RDW_ERASE | RDW_ALLCHILDREN | RDW_UPDATENOW | RDW_FRAME);
            }
        }

        public static IntPtr GetTargetMainWindow(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            // GA_ROOT gives the top-level window that contains a child control.
            return GetAncestor(hWnd, GA_ROOT);
        }

        public static void MoveToForeground(IntPtr hWnd)
        {
            WrapForCS.UtilWrap.FocusWindow(hWnd);
        }

        private static AppSso.Param ToParam(Field field, int id)
        {
            // Password fields become password steps with an empty value; other fields keep their
            // current text. Every step starts client-editable and encrypted.
            return new AppSso.Param
            {
                Id = id,
                CtrlId = field.CtrlId,
                Target = field.Target,
                Value = field.IsPassword ? string.Empty : field.Text,
                Action = (int)(field.IsPassword ? SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_PASSWORD : SsoAppAdvancedParamViewModel.ACTION_TYPE.TYPE_INPUT),
                Permission = (int)AppSsoData.PARAM_PERMISSION.CLIENT_READ,
                Encrypted = true,
            };
        }

        private static List<Field> GetFields(IntPtr hWnd, AppSsoData.SETTING_TYPE type)
        {
            if (IsWin32Type(type))
            {
                return GetWin32Fields(hWnd);
            }
            var fields = new List<Field>();
            // All edit elements in the whole subtree, in UI Automation's tree order.
            var edits = AutomationElement.FromHandle(hWnd).FindAll(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit));
            for (int i = 0; i < edits.Count; i++)
            {
                var field = FromAutomationElement(edits[i]);
                if (IsIndexType(type))
                {
                    // For index types the target is the 0-based position, so the second edit field
                    // gets "1". This replaces the AutomationId or Name target.
                    field.Target = i.ToString();
                }
                fields.Add(field);
            }
            return fields;
        }

        private static List<Field> GetWin32Fields(IntPtr hWnd)
        {
            var fields = new List<Field>();
            EnumChildWindows(hWnd, (child, _) =>
            {
                // Any visible child whose class name contains "Edit", ignoring case, counts.
                // EnumChildWindows also visits children of children.
                if (IsWindowVisible(child) && GetClassName(child).Contains("Edit", StringComparison.OrdinalIgnoreCase))
                {
                    fields.Add(FromWin32Window(child));
                }
                return true;
            }, IntPtr.Zero);
            return fields;
        }

        private static Field FromWin32Window(IntPtr hWnd)
        {
            GetWindowRect(hWnd, out RECT rect);
            int ctrlId = GetDlgCtrlID(hWnd);
            // Target repeats the control id as text, so Win32 fields are matched by string like
            // the other types. IsPassword comes from the ES_PASSWORD style bit.
            return new Field
            {
                CtrlId = ctrlId,
                Target = ctrlId.ToString(),
                IsPassword = (GetWindowLong(hWnd, GWL_STYLE) & ES_PASSWORD) != 0,
                Rect = rect,
                Text = GetText(hWnd),
            };
        }

        private static Field FromAutomationElement(AutomationElement element)
        {
            var current = element.Current;
            var bounds = current.BoundingRectangle;
            string text = current.Name;
            // Password elements keep their Name and are not read through ValuePattern. Other
            // elements report their current value when they support that pattern.
            if (!current.IsPassword && element.TryGetCurrentPattern(ValuePattern.Pattern, out object pattern))
            {
                text = ((ValuePattern)pattern).Current.Value;
            }
            // Target falls back to Name when AutomationId is empty. An empty bounding box becomes
            // a default RECT.
            return new Field
            {
                Target = string.IsNullOrEmpty(current.AutomationId) ? current.Name : current.AutomationId,
                IsPassword = current.IsPassword,
                Rect = bounds.IsEmpty ? new RECT() : new RECT { Left = (int)bounds.Left, Top = (int)bounds.Top, Right = (int)bounds.Right, Bottom = (int)bounds.Bottom },
                Text = text ?? string.Empty,
            };
        }

        /// <summary>
        /// The field under a point; with anyElement, whatever element is there (for reading a text).
        /// For built-in rules the target is the field's number among its window's edit fields.
        /// </summary>
        private static Field? GetFieldFromPoint(AppSsoData.SETTING_TYPE type, int x, int y, bool anyElement = false)
        {
            var point = new POINT { x = x, y = y };
            // WindowFromPoint returns the window under the point, which for a Win32 application is
            // usually the control itself.
            IntPtr hWnd = WindowFromPoint(point);
            if (hWnd == IntPtr.Zero)
            {
                return null;
            }
            if (IsWin32Type(type))
            {
                // Without anyElement, a control at the point that is not an edit field gives no
                // field.
                if (!anyElement && !GetClassName(hWnd).Contains("Edit", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                return FromWin32Window(hWnd);
            }
            var element = AutomationElement.FromPoint(new System.Windows.Point(x, y));
            if (element == null || (!anyElement && element.Current.ControlType != ControlType.Edit))
            {
                return null;
            }
            var field = FromAutomationElement(element);
            // Index types need the field's number. It is looked up among all edit fields of the
            // top-level window by an exactly equal rectangle, and no match gives null.
            if (IsIndexType(type) && !anyElement)
            {
                var rect = field.Rect;
                var same = GetFields(GetTargetMainWindow(hWnd), type).FirstOrDefault(f =>
                    f.Rect.Left == rect.Left && f.Rect.Top == rect.Top && f.Rect.Right == rect.Right && f.Rect.Bottom == rect.Bottom);
                if (same == null)
                {
                    return null;
                }
                field.Target = same.Target;
            }
            return field;
        }

        /// <summary>
        /// Every text of the window and its elements: Win32 child window texts and the names of
        /// the UI Automation text elements.
        /// </summary>
        private static List<string> GetTexts(IntPtr hWnd)
        {
            var texts = new List<string>();
            // Child window texts are collected first. A UI Automation failure is only traced, so
            // the Win32 texts are still returned.
            EnumChildWindows(hWnd, (child, _) =>
            {
                texts.Add(GetText(child));
                return true;
            }, IntPtr.Zero);
            try
            {
                foreach (AutomationElement element in AutomationElement.FromHandle(hWnd).FindAll(TreeScope.Descendants,
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Text)))
                {
                    texts.Add(element.Current.Name);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, nameof(GetTexts));
            }
            // Empty texts are dropped, so they are never matched against a subtitle.
            return texts.Where(t => !string.IsNullOrEmpty(t)).ToList();
        }

        /// <summary>
        /// The subtitle is read from the window's texts: the first text holding one of the
        /// setting's patterns (separators such as ": " or " - ") gives the part after it, e.g.
        /// "Server: host01" gives "host01".
        /// </summary>
        private static string FindSubTitle(IntPtr hWnd, string settingJson)
        {
            var setting = string.IsNullOrEmpty(settingJson) ? null : JsonHelper.Deserialize<Setting>(settingJson);
            // Without setting JSON or patterns nothing is searched, and the subtitle is empty.
            var patterns = (setting?.patterns ?? Array.Empty<string>()).Where(p => !string.IsNullOrEmpty(p)).ToList();
            foreach (var text in GetTexts(hWnd))
            {
                foreach (var pattern in patterns)
                {
                    int index = text.IndexOf(pattern, StringComparison.Ordinal);
                    // Example: pattern " - " on "Host - db01〕" gives "db01". A pattern at the very
                    // end of a text gives an empty result, and the search goes on.
                    string subtitle = index < 0 ? string.Empty : text.Substring(index + pattern.Length).Trim().TrimEnd('〕', '】');
                    if (subtitle.Length > 0)
                    {
                        return subtitle;
                    }
                }
            }
            return string.Empty;
        }

        private static bool Matches(string text, string? expected, AppSsoData.SETTIONG_CONDITION condition)
        {
            // A missing expected value matches everything, so an entry with no title or no
            // subtitle does not filter on it.
            if (string.IsNullOrEmpty(expected))
            {
                return true;
            }
            if (condition == AppSsoData.SETTIONG_CONDITION.PREFIX)
            {
                return text.StartsWith(expected, StringComparison.Ordinal);
            }
            if (condition == AppSsoData.SETTIONG_CONDITION.CONTAIN)
            {
                return text.Contains(expected, StringComparison.Ordinal);
            }
            // Any other condition, SAME included, needs an exact ordinal match.
            return text == expected;
        }

        private static string GetProcessName(IntPtr hWnd)
        {
            try
            {
                GetWindowThreadProcessId(hWnd, out uint processId);
                using var process = Process.GetProcessById((int)processId);
                // ".exe" is appended because ProcessName has no extension. A process that has
                // ended or cannot be opened gives an empty name.
                return process.ProcessName + ".exe";
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
