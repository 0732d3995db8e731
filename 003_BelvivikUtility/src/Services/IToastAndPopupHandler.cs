/*
 * Shows popups with up to three buttons, a text-entry popup, and toasts; every popup overload
 * takes an addToQue flag, and only the header overload also has a cancelable flag.
 */
using System;
using System.Threading.Tasks;


namespace Belvivik.Utility.Services;

public interface IToastAndPopupHandler
{

    Task ShowPopup(string message, string positive_btn_text = null, string negative_btn_text = null, Action positive_button_action = null, Action negative_button_action = null, bool addToQue = true);

    Task ShowPopup(string message, string positive_btn_text, string negative_btn_text, string neutral_btn_text, Action positive_button_action, Action negative_button_action,
        Action neutral_button_action, bool addToQue = true);

    Task ShowPopup(string header, string message, string positive_btn_text = null, string negative_btn_text = null, string neutral_btn_text = null, Action positive_button_action = null, Action negative_button_action = null,
        Action neutral_button_action = null, bool cancelable = true, bool addToQue = true);

    /// <summary>
    /// The positive action takes a string argument while the negative one takes none; the edit
    /// text's initial text and hint are optional.
    /// </summary>
    Task ShowPopupWithEditText(string header, string message, string positive_btn_text, Action<string> positive_button_action, string negative_btn_text = null,
        Action negative_button_action = null, string edittext_text = null, string edittext_hint = null, bool addToQue = true);

    Task ShowToastNotification(string message, bool short_toast);
}
