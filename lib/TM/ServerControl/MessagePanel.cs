/*
 * Renders a div with a message and an icon glyph, and carries the message across a
 * CtrlPage.Refresh redirect. Show keeps the message on the control and records it in
 * HttpContext.Items under the control's UniqueID. Refresh moves that dictionary into Session, and
 * after the reload OnInit of the panel with the same UniqueID takes its entry back out.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;

namespace TM.ServerControl
{
    public enum MessagePanelIcon
    {
        Info,
        Information,
        Infomation2,
        Success,
        Warning,
        Stop,
        Error,
        Error1,
        Secondary
    }

    /// <summary>
    /// 訊息區塊：顯示一段訊息（可含 HTML）與圖示；沒有訊息時不輸出。
    /// 訊息顯示後若以 CtrlPage.Refresh() 重新載入，訊息於重新載入後顯示。
    /// </summary>
    public class MessagePanel : WebControl
    {
        private string _message;
        private MessagePanelIcon _icon;

        public MessagePanel() : base(HtmlTextWriterTag.Div)
        {
        }

        public void Show(string message, MessagePanelIcon icon)
        {
            _message = message;
            _icon = icon;
            var shown = Context.Items[CtrlPage.PendingMessagesKey] as Dictionary<string, object[]>;
            if (shown == null)
            {
                shown = new Dictionary<string, object[]>();
                Context.Items[CtrlPage.PendingMessagesKey] = shown;
            }
            // Keying by UniqueID lets several panels on one page each get their own message back;
            // a second Show on the same panel overwrites the first.
            shown[UniqueID] = new object[] { message, icon };
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Session is null when session state is off for the page; nothing is carried over in
            // that case.
            var pending = Context.Session == null ? null : Context.Session[CtrlPage.PendingMessagesKey] as Dictionary<string, object[]>;
            object[] message;
            if (pending != null && pending.TryGetValue(UniqueID, out message))
            {
                // Entries are removed once taken, so a later ordinary reload does not show the
                // message again; the session key goes when the dictionary is empty.
                pending.Remove(UniqueID);
                if (pending.Count == 0)
                {
                    Context.Session.Remove(CtrlPage.PendingMessagesKey);
                }
                // A message already set on this control keeps priority over the carried one.
                if (_message == null)
                {
                    _message = (string)message[0];
                    _icon = (MessagePanelIcon)message[1];
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A null or empty message renders nothing, not even the div tag.
            if (!string.IsNullOrEmpty(_message))
            {
                base.Render(writer);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string cssClass = CssClass;
            // For example, icon Warning with CssClass "wide" writes class="MessagePanel
            // MessagePanel-Warning wide". The original CssClass is restored afterwards, so a
            // second render does not stack the prefixes.
            CssClass = ("MessagePanel MessagePanel-" + _icon + " " + cssClass).Trim();
            base.AddAttributesToRender(writer);
            CssClass = cssClass;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<span class=\"MessagePanelIcon\">" + IconText(_icon) + "</span> ");
            writer.Write(_message);
        }

        private static string IconText(MessagePanelIcon icon)
        {
            // Info, Information and Infomation2 have no case of their own and take the default
            // glyph.
            switch (icon)
            {
                case MessagePanelIcon.Success: return "&#10004;";
                case MessagePanelIcon.Warning: return "&#9888;";
                case MessagePanelIcon.Stop: return "&#9940;";
                case MessagePanelIcon.Error:
                case MessagePanelIcon.Error1: return "&#10006;";
                case MessagePanelIcon.Secondary: return "&#8226;";
                default: return "&#8505;";
            }
        }
    }
}
