/*
 * Defines a popup message for the web UI, built from Windows Forms message-box buttons, icon and
 * default-button values, and the reply that carries the pressed button, typed text and chosen
 * combo-box entry.
 */
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using System.Collections.Generic;

namespace AppFrameWork
{ 
    public class WebUIMessage
    {
        public int Index;
        public bool HasInput;
        public bool IsValid;
        public string Title;
        public string Message;
        public MessageBoxButtons Buttons;
        public MessageBoxIcon Icon;
        public MessageBoxDefaultButton DefaultButton;
        public string ImageName;
        public List<string> ComboBoxEntries;
        public bool IsAppModeAPI;
        /// <summary>
        /// Only these two flags and HasResponse below have initializers; the other fields take C#
        /// defaults, so Title, Message and ComboBoxEntries are null until set.
        /// </summary>
        public bool IsAutoClosePopUp = false;
        public bool shouldTextBoxBeAdded = false;
        public HostState AppState;
    }

    public class WebUIMessageReply
    {
        public ResponseButton ResponseButton;
        public string UserTextBoxInput;
        public string SelectedComboBoxValue;
        /// <summary>
        /// HasResponse starts false, while the reply's text fields start null.
        /// </summary>
        public bool HasResponse = false;
    }
}
