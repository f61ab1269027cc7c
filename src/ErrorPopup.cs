/*
 * Shows an error popup loaded from an SWF symbol and reports how it was dismissed through a
 * one-string callback. After construction, Init must run: it wires the OK button and the
 * full-screen overlay to click handlers and fills the title, message and button label with
 * defaults. UpdateTitle, UpdateMessage and UpdateButton replace those texts afterwards. Both the
 * OK button and the overlay end in Close, which passes a result to the callback given to
 * SetCallback. The OK button yields the restore result only when Type equals
 * TYPE_RESTORE_TRANSACTION.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

public class ErrorPopup : MovieClip
{
    private const string UP = "Up";
    private const string DOWN = "Down";

    public const string TYPE_ERROR = "error";
    public const string TYPE_RESTORE_TRANSACTION = "restore_transaction";
    /// <summary>
    /// Read only by OnButtonClick; any other value, null included, makes every click close with
    /// RESULT_CLOSE.
    /// </summary>
    public string Type;

    public const string RESULT_CLOSE = "close";
    public const string RESULT_RESTORE_TRANSACTION = "restore_transaction";

    public delegate void Callback(string aResult);
    /// <summary>
    /// Close invokes this directly, so SetCallback has to be called before the popup can be
    /// dismissed.
    /// </summary>
    private Callback mCallback;

    private MovieClip mOkButton = null;

    private TextField mTitleText = null;
    private TextField mMessageText = null;

    public const string DEFAULT_TITLE = "Error";
    public const string DEFAULT_MESSAGE = "Well, this is embarrassing. We are having trouble processing your request. Try connecting your device to the Internet or try again later.";
    private TextField mButtonText = null;
    public const string DEFAULT_BUTTON = "ok";

    private DisplayObject mOverlay = null;

    public ErrorPopup() : base(MovieClipUtils.GetResolutionPath("Yuki_UI_Popup.swf", "ErrorPopup"))
    {

    }

    /// <summary>
    /// The order matters: InitText reads the Label child of mOkButton, so InitButton must run
    /// first. Repeated calls add no extra listeners because of the null guards, but they reset all
    /// three texts to their defaults.
    /// </summary>
    public void Init()
    {
        InitButton();
        InitOverlay();
        InitText();
    }

    public void UpdateMessage(string aMessage = "")
    {
        // Only the exact empty string selects the default; any other text, whitespace included, is
        // shown as given.
        if (aMessage == string.Empty) mMessageText.text = DEFAULT_MESSAGE;
        else mMessageText.text = aMessage;
    }

    public void UpdateTitle(string aTitle = "")
    {
        if (aTitle == string.Empty) mTitleText.text = DEFAULT_TITLE;
        else mTitleText.text = aTitle;
    }

    public void UpdateButton(string aButtonMessage = "")
    {
        if (aButtonMessage == string.Empty) mButtonText.text = DEFAULT_BUTTON;
        else mButtonText.text = aButtonMessage;
    }

    private void InitButton()
    {
        if (mOkButton == null) mOkButton = CreateButtonEvent("OkButton");
    }

    private void InitOverlay()
    {
        if (mOverlay == null)
        {
            mOverlay = getChildByName("Overlay");
            mOverlay.addEventListener(MouseEvent.CLICK, OnButtonClick);
        }
    }

    /// <summary>
    /// Mouse input to the children is turned off, so a click on the Label text reports the button
    /// itself as the event target. OnButtonClick relies on that when it compares the target with
    /// mOkButton.
    /// </summary>
    private MovieClip CreateButtonEvent(string aLinkageName)
    {
        MovieClip lButton = getChildByName("container").getChildByName(aLinkageName) as MovieClip;
        lButton.gotoAndStop(UP);
        lButton.mouseChildrenEnabled = false;
        lButton.addEventListener(MouseEvent.MOUSE_DOWN, OnButtonDown);
        // Leaving the button also returns it to the Up frame, so a press dragged off it does not
        // stay drawn as pressed.
        lButton.addEventListener(MouseEvent.MOUSE_LEAVE, OnButtonUp);
        lButton.addEventListener(MouseEvent.MOUSE_UP, OnButtonUp);
        lButton.addEventListener(MouseEvent.CLICK, OnButtonClick);
        return lButton;
    }

    private void InitText()
    {
        mTitleText = getChildByName("container").getChildByName<TextField>("TitleMessage");
        mTitleText.text = DEFAULT_TITLE;
        mMessageText = getChildByName("container").getChildByName<TextField>("VideoMessage");
        mMessageText.text = DEFAULT_MESSAGE;
        mButtonText = mOkButton.getChildByName<TextField>("Label");
        mButtonText.text = DEFAULT_BUTTON;
    }

    public void SetCallback(Callback aCallback)
    {
        mCallback = aCallback;
    }

    //=========================
    // UTIL
    //=========================
    private void OnButtonDown(CEvent aEvent)
    {
        (aEvent.currentTarget as MovieClip).gotoAndStop(DOWN);
    }

    private void OnButtonUp(CEvent aEvent)
    {
        (aEvent.currentTarget as MovieClip).gotoAndStop(UP);
    }

    private void OnButtonClick(CEvent aEvent)
    {
        // A click on the overlay has the overlay as its target, so it closes with RESULT_CLOSE
        // even in restore mode.
        if (aEvent.target == mOkButton && Type == TYPE_RESTORE_TRANSACTION)
        {
            Close(RESULT_RESTORE_TRANSACTION);
            return;
        }

        Close();
    }

    /// <summary>
    /// Nothing here removes the popup from the display list; it only reports the result to the
    /// callback's owner.
    /// </summary>
    private void Close(string aResult = RESULT_CLOSE)
    {
        mCallback(aResult);
    }
}
