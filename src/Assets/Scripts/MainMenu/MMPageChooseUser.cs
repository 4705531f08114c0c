/*
 * Drives the main-menu page where a person picks, adds, deletes, imports or exports a user. Five
 * sections share one scrolling list of name buttons and one column of side buttons. InitPage
 * builds the buttons and dialogs and loads the user list. LayoutPage computes every rectangle for
 * the current section, PassOnGUIPage draws the page and handles clicks on each GUI event, and
 * PassUpdate polls the server client each frame for user data, import lists, dialog answers and
 * suggestions. After InitPage, sections change through OpenSection, which swaps the list contents,
 * requests a relayout and recomputes which side buttons are visible; picking a name only sets
 * userChoosed, and navigation waits until the client reports the user's data has arrived.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MMPageChooseUser : MMPageBase
{
    private float backgroundPercentX = 0.8f; //80%
    private float backgroundPercentY = 0.90f; //90%
    /// <summary>
    /// Offset of the name list inside its scroll view; the mouse wheel adds to y in PassOnGUIPage,
    /// and GUI.BeginScrollView writes the result back each GUI pass.
    /// </summary>
    private Vector2 scrollPosition = new Vector2(0.0f, 0.0f);
    private float scrollPercentBackgroundX = 0.9f; //90%
    private float scrollPercentBackgroundY = 0.9f; //90%
    private float picturePercentScrollX = 0.125f; //12.5%
    private float userButtonPercentX = 0.15f; //15%
    private float userButtonRatio = 2.5f; //x to 1
    private float userButtonSpacing = 2.0f; //pixesl
    /// <summary>
    /// The scroll area's height is split into this many equal rows, so about eight names show
    /// before scrolling; see the worked numbers in LayoutPage.
    /// </summary>
    private int numUserNameButtonsPerPage = 8;
    private float userNameButtonSpacing = 4.0f; //pixels
    /// <summary>
    /// Copied from MainMenuNav in InitPage; nothing else on this page reads it.
    /// </summary>
    public bool userThumbnails = false;
    /// <summary>
    /// Current section; it selects the side buttons, the list contents, the extra header or
    /// add-user panel, and how a name click is handled.
    /// </summary>
    private MMPageChooseUser.Section section;
    /// <summary>
    /// Name buttons shown in the scroll list, holding local users or, in the ImportUser section,
    /// exported users; null while an import list is still awaited.
    /// </summary>
    private RollButton[] users;

    /// <summary>
    /// Extra conditions that can hide a side button a section allows: import and export need the
    /// clinical version and normal mode, new and delete need only normal mode, and a button missing
    /// from this map has no extra condition.
    /// </summary>
    private static readonly Dictionary<UserButtonEnum, UserButtonFlags> userButtonFlags = new Dictionary<UserButtonEnum, UserButtonFlags>()
    {
        { UserButtonEnum.ImportUser, UserButtonFlags.All },
        { UserButtonEnum.ExportUser, UserButtonFlags.All },
        { UserButtonEnum.NewUser, UserButtonFlags.NoReviewMode },
        { UserButtonEnum.RemoveUser, UserButtonFlags.NoReviewMode },
    };

    /// <summary>
    /// Side buttons indexed by UserButtonEnum value, sized by UserButtonEnum.Count; only entries
    /// whose active flag is set get laid out and drawn.
    /// </summary>
    private RollButton[] userButton;
    private GUIStyle caretStyle;
    private Rect scrollRect;
    private Rect scrollContentRect;
    private Rect backgroundImageRect;
    private Texture backgroundImage;
    private Texture caret;
    /// <summary>
    /// Height added above the background for the instruction text and back/cancel button in the
    /// remove, import and export sections.
    /// </summary>
    private float removeSectionHeight;
    /// <summary>
    /// Shared back/cancel button for every section with instruction text; LayoutPage relabels it
    /// from SectionData.CancelSectionButtonText.
    /// </summary>
    private RollButton cancelRemoveUserButton;
    private GUIStyle removeUserTextStyle = new GUIStyle();
    private Rect removeUserTextRect;
    private Rect addUserRect;
    private string addUserText = "type new user";
    private GUIStyle addUserTextStyle = new GUIStyle();
    private Rect addUserTextRect;
    private RollButton addUserOKButton;
    private RollButton addUserCancelButton;
    private GUIStyle addUserTextInputStyle = new GUIStyle();
    private Rect addUserTextInputRect;
    /// <summary>
    /// Cleared in each LayoutPage run for the NewUser section so the next GUI pass focuses the text
    /// field again.
    /// </summary>
    private bool inputHasFocus = false;
    /// <summary>
    /// Text typed into the new-user field; it is only replaced on accepted key presses in
    /// PassOnGUIPage and is sent to SVAddUser when OK is clicked.
    /// </summary>
    private string addUserTextInput = String.Empty;
    /// <summary>
    /// Set once a name is picked in ChooseUser; both PassUpdate and PassOnGUIPage then wait for the
    /// user's data before leaving the page.
    /// </summary>
    private bool userChoosed = false;
    /// <summary>
    /// Set when a suggestion or clinical-version notice is shown; PassOnGUIPage clears it on its
    /// next pass.
    /// </summary>
    private bool suggestionReceived = false;
    private int removingUser = 0; //0 - normal, 1 - first check, 2 - second check
    /// <summary>
    /// Names of local users as last read from the client; ImportUser checks against it for name
    /// conflicts.
    /// </summary>
    private List<string> userList = new List<string>();
    /// <summary>
    /// Dialog for server suggestions and the clinical-version notice; it is drawn on every GUI pass
    /// and only appears once ShowWindow(true) has been called.
    /// </summary>
    private DialogWindow statusDialog = new DialogWindow();
    /// <summary>
    /// Yes/No dialog reused for both delete confirmations; UserNameClicked and PassOnGUIPage
    /// re-initialise its text for each step.
    /// </summary>
    private DialogWindow questionDlg = new DialogWindow();
    /// <summary>
    /// Name awaiting deletion between the first click and the second confirmation; cleared once the
    /// delete is sent or cancelled.
    /// </summary>
    private string userToRemove = String.Empty;
    /// <summary>
    /// Static, so the review-mode notice in PassUpdate appears only once per application run, even
    /// when the page is built again.
    /// </summary>
    private static bool firstTimeOpen = true;
    /// <summary>
    /// Name behind the current overwrite prompt; it is shared by the import and export prompts
    /// because only one section is active at a time.
    /// </summary>
    private string userNameCausingConflict = string.Empty;
    /// <summary>
    /// Each alert field holds a message box while it is on screen and is set back to null when
    /// closed or answered, so a non-null value also stops a second copy being opened.
    /// </summary>
    private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> exportInProgressAlert = null;
    private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> importInProgressAlert = null;
    private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> retrievingExportedUsersListAlert = null;
    private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> userAlreadyExistsAlert = null;
    private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> userAlreadyExportedAlert = null;
    private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> retrievingUserListAlert = null;
    /// <summary>
    /// Set by ImportUser; the next OpenSection to a section other than ImportUser asks the server
    /// for a fresh user list and then clears it.
    /// </summary>
    private bool reloadUserListFromServer = false;

    /// <summary>
    /// Names the server reports as exported; null means not yet fetched or discarded after an
    /// export, which makes PassUpdate request it again.
    /// </summary>
    private string[] usersAvailableForImport;

    /// <summary>
    /// Per-section settings. ChooseUser lists the four side buttons it may show, while RemoveUser,
    /// ImportUser and ExportUser carry a button label and instruction text, which brings in the
    /// header strip and hides every side button. NewUser's empty strings make it match neither
    /// case, so it uses its own add-user panel.
    /// </summary>
    private static readonly Dictionary<Section, SectionData> sectionDataMap = new Dictionary<Section, SectionData>()
    {
        { Section.NewUser, new SectionData(string.Empty, string.Empty) },
        { Section.ChooseUser, new SectionData(
            new UserButtonEnum[] 
                {
                    UserButtonEnum.NewUser,
                    UserButtonEnum.ImportUser,
                    UserButtonEnum.ExportUser,
                    UserButtonEnum.RemoveUser,
                }
            )},
        { Section.RemoveUser, new SectionData(
            "cancel",
            "Click on a user to permanently delete that user.\nClick \"cancel\" to return to user selection") },
        { Section.ImportUser, new SectionData(
            "back",
            "Click on a user to import that user.\nClick \"back\" to return to user selection") },
        { Section.ExportUser, new SectionData(
            "back",
            "Click on a user to export that user.\nClick \"back\" to return to user selection") },
    };

    /// <summary>
    /// Bit flags combined in userButtonFlags; All sets both bits.
    /// </summary>
    [FlagsAttribute]
    private enum UserButtonFlags
    {
        None = 0x0,
        RequiresClinicalVersion = 0x1,
        NoReviewMode = 0x2,
        All = RequiresClinicalVersion | NoReviewMode
    }

    /// <summary>
    /// Section settings built through one of two constructors: one for sections with a back/cancel
    /// header, one for sections that show side buttons.
    /// </summary>
    private struct SectionData
    {
        public string CancelSectionText;
        public string CancelSectionButtonText;
        public UserButtonEnum[] AllowedButtons;

        /// <summary>
        /// The first argument is the button label and the second the instruction text; an empty
        /// label falls back to "cancel", and the section gets no side buttons.
        /// </summary>
        public SectionData(string cancelSectionButtonText, string cancelSectionText)
        {
            CancelSectionText = cancelSectionText;
            AllowedButtons = new UserButtonEnum[0];
            CancelSectionButtonText = cancelSectionButtonText;
            if (string.IsNullOrEmpty(CancelSectionButtonText)) CancelSectionButtonText = "cancel";
        }

        /// <summary>
        /// Used for sections that list side buttons; the empty header text keeps LayoutPage and
        /// PassOnGUIPage from drawing the back/cancel strip.
        /// </summary>
        public SectionData(UserButtonEnum[] allowedButtons)
        {
            AllowedButtons = allowedButtons;
            CancelSectionText = string.Empty;
            CancelSectionButtonText = string.Empty;
        }

        public bool IsCancelable { get { return !string.IsNullOrEmpty(CancelSectionText) || (AllowedButtons != null); } }
    }

    /// <summary>
    /// The numeric values are explicit but sections are only compared and used as dictionary keys
    /// on this page.
    /// </summary>
    public enum Section
    {
        NewUser = 0,
        ChooseUser = 1,
        RemoveUser = 2,
        ImportUser = 3,
        ExportUser = 4,
    }

    /// <summary>
    /// Each value indexes userButton and gives the order buttons stack in; Count is the array
    /// length and the loop bound, not a real button.
    /// </summary>
    public enum UserButtonEnum
    {
        NewUser = 0,
        ImportUser = 1,
        ExportUser = 2,
        Quit = 3,
        RemoveUser = 4,
        Count
    }

    /// <summary>
    /// Starts in ChooseUser and waits briefly for the client's user list before building styles,
    /// buttons and the delete dialog, then fills the list through GetStoredServerUserList, which
    /// may switch straight to NewUser.
    /// </summary>
    public override void InitPage(MainMenuNav.MMPage page)
    {
        this.section = Section.ChooseUser;

        SVClient.RunMode runMode = SVClient.RunMode.Normal;
        bool bClinicalVersion = false;

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            runMode = SVClient.instance.GetRunMode();
            bClinicalVersion = SVClient.instance.mClinicalVersion;

            //Wait for the user list to be returned
            float time_limit = 2.0f; //seconds
            float t_end = Time.realtimeSinceStartup + time_limit;
            // Spins until the client reports the user list has arrived or two seconds of real time
            // have passed; after a timeout the page carries on with whatever list the client
            // holds.
            while (!SVClient.instance.GetUserListReturned())
            {
                if (Time.realtimeSinceStartup > t_end) { break; }
            }
        }

        this.userThumbnails = MainMenuNav.instance.userThumbnails;

        caret = Caret.instance.GetTexture();
        caretStyle = Caret.instance.GetStyle();

        //Layout Background Image
        backgroundImage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/UserBackground");

        //Layout Text Styles
        removeUserTextStyle.font = (Font)Resources.Load("Fonts/DIN 14");
        removeUserTextStyle.normal.textColor = new Color(1, 1, 1, 1);
        removeUserTextStyle.clipping = TextClipping.Overflow;
        removeUserTextStyle.alignment = TextAnchor.LowerLeft;

        addUserTextStyle.font = (Font)Resources.Load("Fonts/DIN 14");
        addUserTextStyle.normal.textColor = new Color(0, 0, 0, 1);
        addUserTextStyle.clipping = TextClipping.Overflow;
        addUserTextStyle.alignment = TextAnchor.MiddleLeft;

        //Create Buttons
        this.userButton = new RollButton[(int)(UserButtonEnum.Count)];
        this.userButton[(int)(UserButtonEnum.NewUser)] = new RollButton(RollButton.Type.DefaultSmall, "new user");
        this.userButton[(int)(UserButtonEnum.Quit)] = new RollButton(RollButton.Type.DefaultSmall, "quit");
        this.userButton[(int)(UserButtonEnum.RemoveUser)] = new RollButton(RollButton.Type.DefaultSmall, "delete user");
        this.userButton[(int)(UserButtonEnum.ImportUser)] = new RollButton(RollButton.Type.DefaultSmall, "import user");
        this.userButton[(int)(UserButtonEnum.ExportUser)] = new RollButton(RollButton.Type.DefaultSmall, "export user");

        this.cancelRemoveUserButton = new RollButton(RollButton.Type.DefaultSmall, "cancel");

        this.addUserOKButton = new RollButton(RollButton.Type.DefaultSmall, "ok");
        this.addUserCancelButton = new RollButton(RollButton.Type.DefaultSmall, "cancel");

        //Window
        questionDlg.Init(mainContentRect, "Are you sure?", "Are you sure you want to delete this user?", true, DialogWindow.Type.YesNo);
        // Prepares the delete dialog once; UserNameClicked re-initialises it with the chosen name
        // before it is shown.
        questionDlg.Build();

        // Dropping any cached exported-user list makes PassUpdate fetch it again from the server.
        usersAvailableForImport = null;

        GetStoredServerUserList();
    }
    /// <summary>
    /// Rebuilds userList and the name buttons from the client's cached list without contacting the
    /// server. When connected, an empty list opens NewUser and leaves users unchanged; without a
    /// client or connection it shows 20 test entries named "Test 0" to "Test 19".
    /// </summary>
    public void GetStoredServerUserList()
    {
        userList.Clear();
        if (SVClient.instance != null)
        {
            userList.AddRange(SVClient.instance.GUIGetUserList());
        }
        // Array copy so the button loop below indexes it the same way as userList.
        string[] userArray = userList.ToArray();

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            if (userList.Count < 1)
            {
                // The section check stops OpenSection(NewUser) from calling back into this method
                // again while NewUser is already open.
                if (this.section != Section.NewUser)
                {
                    //First time user so must create user
                    this.OpenSection(Section.NewUser);
                }
            }
            else
            {
                this.users = new RollButton[userList.Count];
                for (int i = 0; i < this.users.Length; i++)
                {
                    this.users[i] = new RollButton(RollButton.Type.UserName, userArray[i]);
                }
            }
        }
        else
        {
            //Create some test users;
            this.users = new RollButton[20];
            for (int i = 0; i < 20; i++)
            {
                this.users[i] = new RollButton(RollButton.Type.UserName, "Test " + i);
            }
        }

    }

    /// <summary>
    /// Computes every rectangle for the current section and sets the left-bar texts. Side buttons
    /// stack down the right of the background, a header strip is added above it for sections with
    /// instructions, NewUser shrinks the background to a small add-user panel, and the name rows
    /// always fill the scroll area.
    /// </summary>
    public override void LayoutPage()
    {
        SVClient.RunMode runMode = SVClient.RunMode.Normal;
        bool bClinicalVersion = false;

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            runMode = SVClient.instance.GetRunMode();
            bClinicalVersion = SVClient.instance.mClinicalVersion;

            string sSensorString = "";
            // The caption changes only when one of these device ids is running; otherwise the left
            // bar keeps whatever caption it already had.
            if (SVClient.instance.IsDeviceRunning("WD"))
            {
                sSensorString = "Wild Divine finger sensors connected.";
                MainMenuLayout.instance.SetLeftBarCaption(sSensorString);
            }
            else if (SVClient.instance.IsDeviceRunning("HMD") || SVClient.instance.IsDeviceRunning("HM"))
            {
                sSensorString = "Heart Math emWave sensor connected.";
                MainMenuLayout.instance.SetLeftBarCaption(sSensorString);
            }

        }

        string mainText = "Choose your name from the list";
        // Review mode leaves out the New User hint, since the new-user button is hidden in that
        // mode through NoReviewMode.
        if (runMode != SVClient.RunMode.Review)
        {
            mainText += " or click the New User tab if you're signing in for the first time.";
        }
        else
        {
            mainText += ".";
        }

        // A first-time user sent straight to NewUser sees a welcome line instead of the list
        // instructions.
        if ((!userChoosed) && (this.section == Section.NewUser))        
        { 
            mainText = "Welcome to the " + ProjectSettings.Instance.DetailedProductName + "."; 
        }

        MainMenuLayout.instance.SetLeftBarLabel(mainText);

        // The input style is taken from the current GUI skin and restyled on every layout, so it
        // follows that skin.
        addUserTextInputStyle = GUI.skin.textField;
        addUserTextInputStyle.font = (Font)Resources.Load("Fonts/DIN 16");
        addUserTextInputStyle.normal.textColor = new Color(1, 1, 1, 1);
        addUserTextInputStyle.clipping = TextClipping.Clip;
        addUserTextInputStyle.alignment = TextAnchor.MiddleLeft;

        Vector2 caretSize = Caret.instance.GetCaretSize();

        //Choose background image rect
        backgroundImageRect = Calc.SizeRectInRect(this.mainContentRect, this.backgroundPercentX, this.backgroundPercentY, Calc.Align.CenterCenter, new Vector2(0.0f, 20.0f), 1.2f, true);

        //Determine width of remove user buttons
        float userButtonWidth = userButtonPercentX * this.mainContentRect.width;
        float userButtonHeight = userButtonWidth / userButtonRatio;

        //Resize background image to ensure that there is space
        backgroundImageRect.width = backgroundImageRect.width - userButtonWidth;

        //Layout remove user buttons
        float buttonX = backgroundImageRect.x + backgroundImageRect.width;
        float buttonY = backgroundImageRect.y;
        // Only active buttons advance buttonY, so hidden buttons leave no gap; with 60-high
        // buttons and 2 pixels spacing they start at offsets 0, 62, 124 and so on.
        for (int i = (int)(UserButtonEnum.NewUser); i < (int)(UserButtonEnum.Count); i++)
        {
            if (this.userButton[i].active)
            {
                this.userButton[i].rect = new Rect(buttonX, buttonY, userButtonWidth, userButtonHeight);
                this.userButton[i].Build();
                buttonY += userButtonHeight + userButtonSpacing;
            }
        }


        //Determine scroll rect
        this.scrollRect = Calc.SizeRectInRect(backgroundImageRect, scrollPercentBackgroundX, scrollPercentBackgroundY, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), 0.0f, true);

        SectionData data;
        // True only for RemoveUser, ImportUser and ExportUser, the sections with instruction text.
        if (sectionDataMap.TryGetValue(this.section, out data) && !string.IsNullOrEmpty(data.CancelSectionText))
        {
            this.cancelRemoveUserButton.Init(RollButton.Type.DefaultSmall, data.CancelSectionButtonText);
            // The strip is one button high plus the margin between the background and the scroll
            // area, which is the x inset reused as a vertical margin.
            this.removeSectionHeight = (userButtonHeight + (this.scrollRect.x - backgroundImageRect.x));
            // The background grows upward by the strip height, so the list keeps its place and the
            // strip sits above it.
            backgroundImageRect.y = backgroundImageRect.y - removeSectionHeight;
            backgroundImageRect.height += removeSectionHeight;
            userButtonWidth *= 0.8f;
            // Right-aligned with the scroll area and at 80% of the side-button width; after the
            // shift its bottom lands exactly on the background's original top edge.
            this.cancelRemoveUserButton.rect = new Rect((this.scrollRect.x + this.scrollRect.width) - userButtonWidth, backgroundImageRect.y + removeSectionHeight - userButtonHeight, userButtonWidth, userButtonHeight);
            this.cancelRemoveUserButton.Build();
            // The instruction text fills the strip to the left of the button, bottom-aligned
            // through removeUserTextStyle.
            this.removeUserTextRect = new Rect(this.scrollRect.x, backgroundImageRect.y, this.scrollRect.width - userButtonWidth, removeSectionHeight);
        }
        else if (this.section == Section.NewUser)
        {
            // Clearing the flag makes the next GUI pass call FocusControl so the caret lands in
            // the name field.
            inputHasFocus = false;

            //Make window a little higher

            float midBufferHeight = 30.0f;

            float topBufferActual = this.scrollRect.x - backgroundImageRect.x;

            // Margin, button row, margin, text row, margin. Example: margin 10, button 60, text
            // row 30 gives 10+60+10+30+10 = 120.
            float heightNeeded =
                topBufferActual +
                userButtonHeight +
                topBufferActual + midBufferHeight +
                topBufferActual;

            backgroundImageRect.height = heightNeeded;

            // After the height is reduced, the panel is re-centred in the main content and the
            // scroll area is sized again from it.
            backgroundImageRect = Calc.AlignRectInRect(backgroundImageRect, mainContentRect, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), true);
            this.scrollRect = Calc.SizeRectInRect(backgroundImageRect, scrollPercentBackgroundX, scrollPercentBackgroundY, Calc.Align.CenterCenter, new Vector2(0.0f, 0.0f), 0.0f, true);

            float top = backgroundImageRect.y + topBufferActual;

            //Add user layout
            Vector2 addUserTextSize = addUserTextStyle.CalcSize(new GUIContent(addUserText));
            this.addUserTextRect = new Rect(scrollRect.x, top, addUserTextSize.x, midBufferHeight);

            // X where the input box starts, one margin to the right of the "type new user" label;
            // the cancel button also starts here.
            float textInBoxBuffer = this.addUserTextRect.x + this.addUserTextRect.width + topBufferActual;

            this.addUserTextInputRect = new Rect(textInBoxBuffer, top, (this.scrollRect.x + this.scrollRect.width) - textInBoxBuffer, midBufferHeight);

            userButtonWidth *= 0.8f;
            // OK sits at the right edge of the scroll area with its bottom one margin above the
            // panel's bottom; in the 120 example its top is 50 below the panel top.
            this.addUserOKButton.rect = new Rect(this.scrollRect.x + this.scrollRect.width - userButtonWidth, backgroundImageRect.y + heightNeeded - userButtonHeight - topBufferActual, userButtonWidth, userButtonHeight);
            this.addUserOKButton.Build();

            this.addUserCancelButton.rect = new Rect(textInBoxBuffer, backgroundImageRect.y + heightNeeded - userButtonHeight - topBufferActual, userButtonWidth, userButtonHeight);
            this.addUserCancelButton.Build();
        }

        //Layout user names

        float userButtonBlockHeight = scrollRect.height / numUserNameButtonsPerPage;
        userButtonHeight = userButtonBlockHeight - userNameButtonSpacing;
        // The scrollbar width is subtracted so a vertical scrollbar does not cover the names.
        userButtonWidth = scrollRect.width - WindowLayout.GetScrollbarWidth();

        buttonY = 0.0f;
        if (users != null)
        {
            for (int i = 0; i < this.users.Length; i++)
            {
                // Positions are relative to the scroll view's content, so the first row starts at
                // 0.
                this.users[i].rect = new Rect(0, buttonY, userButtonWidth, userButtonHeight);
                this.users[i].Build();
                buttonY += (userButtonBlockHeight);
            }
        }
        // Content height is rows times block height, 20 users × 50 = 1000 in the example, which
        // sets how far the view scrolls; with no users it is zero high.
        this.scrollContentRect = new Rect(0.0f, 0.0f, userButtonWidth, buttonY);

    }

    /// <summary>
    /// Runs on each GUI event. It leaves the page once the chosen user's data has arrived, reacts
    /// to server-side user-list changes, steps through the two-stage delete confirmation, then
    /// draws the background, side buttons, name list and the section's extra controls.
    /// </summary>
    public override void PassOnGUIPage()
    {
        // The same navigation is also done in PassUpdate; whichever runs first after the data
        // arrives opens the next screen.
        if (this.userChoosed)
        {
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                if (SVClient.instance.IsUserDataReceived())
                {
                    Debug.Log("received data. Go to next.");

                    // Review data from any previous user is cleared before the new user's screens
                    // open.
                    SessionReview.Clear();

                    if (SVClient.instance.mEmotionDetection)
                    {
                        Nav.instance.OpenSection(Nav.Section.EmotionDetection);
                    }
                    else if (ActiveUser.instance.IsCompletedCoach() || SVClient.instance.AlwaysUnlockMainMenu)
                    {
                        // Reaching the main menu through AlwaysUnlockMainMenu also marks the coach
                        // completed locally and on the server.
                        if (!ActiveUser.instance.IsCompletedCoach())
                        {
                            ActiveUser.instance.SetCompletedCoach(true);
                            SVClient.instance.SVSendCoachCompleted();
                        }

                        MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
                    }
                    else
                    {
                        if (ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.Ease)
                        {
                            // SVClient asks for the coach section once the user data is parsed; the server's answer opens the coach
                            Debug.Log("coach isn't completed: the server's section opens Coach");
                        }
                        else
                        {
                            SVClient.instance.SVStartVideo("Know How", "Introduction");
                            MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
                        }
                    }
                }

            }
            else
            {
                // Without a connection there is no user data to wait for, so the coach opens
                // straight away.
                Nav.instance.OpenSection(Nav.Section.Coach);
            }
        }

        // Skipped in ImportUser because the list there shows exported users rather than local
        // ones.
        if (this.section != Section.ImportUser && SVClient.instance != null && SVClient.instance.IsConnected() && SVClient.instance.GetUserListChanged())
        {
            // A list change after an add or delete ends that operation: the waiting message closes
            // and ChooseUser reloads the list; in other sections the list is refreshed in place.
            if (this.section == Section.NewUser || this.section == Section.RemoveUser)
            {
                if (retrievingUserListAlert != null)
                {
                    retrievingUserListAlert.Close();
                    retrievingUserListAlert = null;
                }

                this.OpenSection(Section.ChooseUser);
            }
            else
            {
                GetStoredServerUserList();
                this.guiNeedsLayout = true;
            }
        }

        statusDialog.GUIWindow();
        if (suggestionReceived)
        {
            suggestionReceived = false;
        }

        // removingUser moves from 1 to 2 on the first Yes, and the second Yes sends the delete; No
        // at either step resets it to 0 and returns to ChooseUser.
        if (removingUser > 0)
        {
            DialogWindow.ButtonType response = questionDlg.GUIWindow();

            if (response == DialogWindow.ButtonType.Yes)
            {
                if (removingUser == 1)
                {
                    removingUser = 2;
                    // The second prompt uses a half-height dialog with a stronger warning and the
                    // same name.
                    questionDlg.Init(new Rect(mainContentRect.x, mainContentRect.y, mainContentRect.width, mainContentRect.height / 2), "Repeat confirmation", "ALL USER FILES WILL BE PERMANENTLY DELETED AND CANNOT BE RESTORED!  Are you sure you want to permanently delete user " + userToRemove + "?", true, DialogWindow.Type.YesNo);
                    questionDlg.Build();
                    questionDlg.ShowWindow(true);
                }
                else if (removingUser == 2)
                {
                    removingUser = 0;
                    if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
                        // The name is sent to the server and a waiting message stays up until the
                        // user-list change above closes it and returns to ChooseUser.
                        SVClient.instance.SVRemoveUser(userToRemove);
                        userToRemove = string.Empty;
                        if (retrievingUserListAlert == null)
                        {
                            retrievingUserListAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Retrieving a list of users, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
                        }
                    }
                    else
                    {
                        // Without a connection nothing is deleted; the page only returns to user
                        // selection.
                        userToRemove = string.Empty;
                        this.OpenSection(Section.ChooseUser);
                    }
                }
            }
            else if (response == DialogWindow.ButtonType.No)
            {
                removingUser = 0;
                userToRemove = string.Empty;
                this.OpenSection(Section.ChooseUser);
            }
        }

		//Draw background
        GUI.DrawTexture(this.backgroundImageRect, this.backgroundImage);
        for (int i = (int)(UserButtonEnum.NewUser); i < (int)(UserButtonEnum.Count); i++)
        {
            // Only active buttons are drawn and clickable; the drawing order matches the stacking
            // order in LayoutPage.
            if (this.userButton[i].active && this.userButton[i].GUIButton())
            {
                this.UserButtonClicked((UserButtonEnum)(i));
            }
        }

		if (users != null && this.section != Section.NewUser) {
			//Perform mouse scrolling
			if (Event.current.type == EventType.ScrollWheel) {
				scrollPosition.y += (Event.current.delta.y);
			}
		
			//Perform scrolling views
			scrollPosition = GUI.BeginScrollView(scrollRect, scrollPosition, scrollContentRect);
			for (int i = 0; i < users.Length; i++) {
				if (users[i].GUIButton ()) {
				    // The button's text is passed on, so what a click does depends on the current
				    // section rather than on the button.
				    UserNameClicked(users[i].text);
				}
			}
		
			GUI.EndScrollView();
		}

        SectionData data;
        if (sectionDataMap.TryGetValue(this.section, out data) && !string.IsNullOrEmpty(data.CancelSectionText))
        {
            GUI.Label(removeUserTextRect, data.CancelSectionText, removeUserTextStyle);
            // The same button serves as "cancel" or "back"; each of these sections returns to
            // ChooseUser.
            if (this.cancelRemoveUserButton.GUIButton())
            {
                this.OpenSection(Section.ChooseUser);
            }
        }
        else if (this.section == Section.NewUser)
        {
            GUI.Label(this.addUserTextRect, this.addUserText, this.addUserTextStyle);

            if (this.addUserCancelButton.GUIButton())
            {
                this.OpenSection(Section.ChooseUser);
            }

            if (this.addUserOKButton.GUIButton())
            {
                // The typed text is passed as typed, so what counts as a valid name is left to the
                // server's add-user handling.
                UserNameClicked(this.addUserTextInput);
            }

            //Code for character input control
            bool passEvent = Event.current.isKey && Event.current.type == EventType.KeyDown;
            GUI.SetNextControlName("input");
            string newText = GUI.TextField(this.addUserTextInputRect, this.addUserTextInput, this.addUserTextInputStyle);
            // Only key presses the field consumed are considered. A character code above 127 is
            // consumed again and the field is redrawn with the old text, so that character is
            // dropped; any other press keeps the field's new text.
            if (passEvent && Event.current.type == EventType.Used)
            {
                if (Event.current.character > 127)
                {
                    Event.current.Use();
                    GUI.TextField(this.addUserTextInputRect, this.addUserTextInput, this.addUserTextInputStyle);
                }
                else
                {
                    this.addUserTextInput = newText;
                }
            }
            
            if (!inputHasFocus)
            {
                inputHasFocus = true;
                GUI.FocusControl("input");
            }
        }
    }

    /// <summary>
    /// Runs each frame. It shows the one-time review-mode notice, updates which side buttons are
    /// visible, leaves the page once the chosen user's data has arrived, and otherwise handles
    /// import/export progress, overwrite answers, the exported-user list fetch and server
    /// suggestions.
    /// </summary>
    public override void PassUpdate()
    {
        SVClient.RunMode runMode = SVClient.RunMode.Normal;
        bool bClinicalVersion = false;

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            runMode = SVClient.instance.GetRunMode();
            bClinicalVersion = SVClient.instance.mClinicalVersion;
        }

        if (firstTimeOpen)
        {
            if (runMode == SVClient.RunMode.Review)
            {
                string reviewMessage = ProjectSettings.Instance.ProductName;
                reviewMessage += " is open in review mode. This mode allows you to review previously recorded sessions without having to attach a heart rate sensor.\n\nTo train with ";
                reviewMessage += ProjectSettings.Instance.ProductName;
                reviewMessage += " please attach a heart rate sensor and reopen ";
                reviewMessage += ProjectSettings.Instance.ProductName;
                reviewMessage += ".";
                GUIUtilities.Instance.MessageBox("Review mode", reviewMessage, DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Low, false);

            }
            firstTimeOpen = false;
        }

        // Run every frame so changes in run mode or clinical status show up without reopening the
        // page.
        UpdateUserButtonsStates();

        if (userChoosed)
        {
            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                if (SVClient.instance.IsUserDataReceived())
                {

                    SVClient.instance.WriteLogFile("received data. Go to next.\r\n");

                    SessionReview.Clear();

                    if (SVClient.instance.mEmotionDetection)
                    {
                        Nav.instance.OpenSection(Nav.Section.EmotionDetection);
                    }
                    else if (ActiveUser.instance.IsCompletedCoach() || SVClient.instance.AlwaysUnlockMainMenu)
                    {
                        if (!ActiveUser.instance.IsCompletedCoach())
                        {
                            ActiveUser.instance.SetCompletedCoach(true);
                            SVClient.instance.SVSendCoachCompleted();
                        }

                        Debug.Log("opening main menu");
                        MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
                    }
                    else
                    {
                        if (ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.Ease)
                        {
                            // SVClient asks for the coach section once the user data is parsed; the server's answer opens the coach
                            Debug.Log("coach isn't completed: the server's section opens Coach");
                        }
                        else
                        {
                            SVClient.instance.SVStartVideo("Know How", "Introduction");
                            MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
                        }
                    }
                }
                else
                {
                    // The client is polled again next frame until the data arrives.
                    SVClient.instance.WriteLogFile("user data isn't received\r\n");
                }

            }
            else
            {
                Debug.Log("Not connected: open Coach");
                Nav.instance.OpenSection(Nav.Section.Coach);
            }
        }
        else
        {
            if (this.section == Section.ExportUser)
            {
                // A user system message from MainMenuNav is taken as the export result; the
                // waiting box closes and the exported list is dropped and re-requested so it
                // includes the new export.
                if (MainMenuNav.instance.IsDisplayingUserSystemMessage && exportInProgressAlert != null)
                {
                    exportInProgressAlert.Close();
                    exportInProgressAlert = null;

                    usersAvailableForImport = null;
                    if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
                        SVClient.instance.RequestUserImportList();
                    }
                }

                if (userAlreadyExportedAlert != null)
                {
                    // Value stays Invalid until the person answers; the alert is then cleared, and
                    // only Yes repeats the export.
                    var result = userAlreadyExportedAlert.Value;

                    if (result != DialogWindow.ButtonType.Invalid)
                    {
                        userAlreadyExportedAlert = null;

                        if (result == DialogWindow.ButtonType.Yes)
                        {
                            ExportUser(userNameCausingConflict);
                        }
                    }
                }
            }
            else if (this.section == Section.ImportUser)
            {
                // The same signal ends the import wait; the local list is refreshed later by
                // OpenSection through reloadUserListFromServer.
                if (MainMenuNav.instance.IsDisplayingUserSystemMessage && importInProgressAlert != null)
                {
                    importInProgressAlert.Close();
                    importInProgressAlert = null;
                }

                if (userAlreadyExistsAlert != null)
                {
                    var result = userAlreadyExistsAlert.Value;

                    if (result != DialogWindow.ButtonType.Invalid)
                    {
                        userAlreadyExistsAlert = null;
                        if (result == DialogWindow.ButtonType.Yes)
                        {
                            ImportUser(userNameCausingConflict);
                        }
                    }
                }
            }

            // The exported-user list is only fetched while no user system message is shown; while
            // one is up, the retrieving message is closed instead.
            if (!MainMenuNav.instance.IsDisplayingUserSystemMessage)
            {
                if (this.usersAvailableForImport == null && SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    var uselistRequest = SVClient.instance.GetUserImportList();
                    if (uselistRequest.IsComplete)
                    {
                        // The completed request is converted to the name array by cast; the list
                        // is rebuilt only if the ImportUser section is open now, and OpenSection
                        // uses the cache otherwise.
                        this.usersAvailableForImport = (string[])uselistRequest;

                        if (retrievingExportedUsersListAlert != null)
                        {
                            retrievingExportedUsersListAlert.Close();
                            retrievingExportedUsersListAlert = null;
                        }

                        if (this.section == Section.ImportUser && this.usersAvailableForImport != null)
                        {
                            PopulateExportedUsersList();
                            this.guiNeedsLayout = true;
                        }
                    }
                    else if (uselistRequest.IsPending)
                    {
                        // The waiting message opens once and stays until the request completes or
                        // a user system message appears.
                        if (retrievingExportedUsersListAlert == null)
                        {
                            retrievingExportedUsersListAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Retrieving exported users' names, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
                        }
                    }
                }
            }
            else
            {
                if (retrievingExportedUsersListAlert != null)
                {
                    retrievingExportedUsersListAlert.Close();
                    retrievingExportedUsersListAlert = null;
                }
            }

            // show error suggestion (if any)
            if (!statusDialog.IsShown() && SVClient.instance != null && SVClient.instance.IsSuggestionReceived())
            {
                DialogWindow.Type dialogType = DialogWindow.Type.YesNo;
                if (SVClient.instance.GetSuggestionType() == SVClient.SuggestionType.OK) dialogType = DialogWindow.Type.OK; // if OK only then only one answer

                suggestionReceived = true;

                statusDialog.Init(mainContentRect, string.Empty, SVClient.instance.GetSuggestionText(), true, dialogType);
                statusDialog.Build();
                statusDialog.ShowWindow(true);
            }
        }
    }

    /// <summary>
    /// Replaces the list buttons with one per exported name, in the order the server returned them.
    /// </summary>
    private void PopulateExportedUsersList()
    {
        this.users = new RollButton[this.usersAvailableForImport.Length];
        for (int i = 0; i < this.users.Length; i++)
        {
            this.users[i] = new RollButton(RollButton.Type.UserName, this.usersAvailableForImport[i]);
        }
    }

    /// <summary>
    /// Switches section and reloads the list for it. ImportUser shows the cached exported names or
    /// asks the server for them, leaving the list empty until they arrive; every other section
    /// reloads local users and, after an import, asks the server for a fresh list too.
    /// </summary>
    public void OpenSection(Section theSection)
    {
        this.section = theSection;
        if (this.section == Section.ImportUser)
        {
            this.users = null;
            if (this.usersAvailableForImport != null)
            {
                PopulateExportedUsersList();
            }
            else if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                SVClient.instance.RequestUserImportList();
            }
        }
        else
        {
            // This may itself switch to NewUser when a connected client has no users.
            this.GetStoredServerUserList();
            if (this.reloadUserListFromServer)
            {
                if (SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVGetUserList();
                }
                this.reloadUserListFromServer = false;
            }
        }

        this.guiNeedsLayout = true;
        // Called at once so side-button visibility is right for the next layout instead of waiting
        // for the next PassUpdate.
        this.UpdateUserButtonsStates();
    }

    /// <summary>
    /// Maps a side-button click to a section change. Adding beyond the seventh user needs the
    /// clinical version; Quit closes the application.
    /// </summary>
    private void UserButtonClicked(UserButtonEnum button)
    {
        switch (button)
        {
            case UserButtonEnum.NewUser:
                // More than six existing users means a new one would be the eighth; for example
                // seven users gives Length 7, and a connected non-clinical client then gets the
                // purchase notice instead of the form.
                if (this.users.Length > 6)
                {
                    if (SVClient.instance != null && SVClient.instance.IsConnected())
                    {
                        if (!SVClient.instance.mClinicalVersion)
                        {
                            DialogWindow.Type dialogType = DialogWindow.Type.OK; // if OK only then only one answer
                            suggestionReceived = true;
                            statusDialog.Init(
                                mainContentRect,
                                "Clinical Version Required", 
                                "To create more than 7 users you need to purchase the Clinical Version of " + ProjectSettings.Instance.ProductName + ".\n\nThe Clinical Version of " + ProjectSettings.Instance.ProductName + " includes additional advanced graph training modes, extensive review graphs, including various heart rate and skin sweat graphs, both for single and multi-session review, as well as commonly used clinical features, such as the ability for new users to skip the coach and go directly to the main menu.\n\nYou can purchase the Clinical Version of " + ProjectSettings.Instance.ProductName + " from your retailer or at teldetix.example",
                                true, dialogType);
                            statusDialog.Build();
                            statusDialog.ShowWindow(true);
                        }
                        else
                        {
                            this.OpenSection(Section.NewUser);
                        }
                    }
                }
                else
                {
                    this.OpenSection(Section.NewUser);
                }
                break;
            case UserButtonEnum.RemoveUser:
                this.OpenSection(Section.RemoveUser);
                break;
            case UserButtonEnum.ImportUser:
                this.OpenSection(Section.ImportUser);
                break;
            case UserButtonEnum.ExportUser:
                this.OpenSection(Section.ExportUser);
                break;
            case UserButtonEnum.Quit:
                Application.Quit();
                break;
        }
    }

    /// <summary>
    /// Handles a name click or the add-user OK according to the section: choose, confirm delete,
    /// add, export or import, with an overwrite prompt when the name already exists on the other
    /// side.
    /// </summary>
    private void UserNameClicked(string name)
    {
        switch (this.section)
        {
            case Section.ChooseUser:
                Debug.Log("Set user: " + name);
                ActiveUser.instance.Reset();
                // The local active user is set even without a connection, so the coach opened on
                // that path has a name.
                ActiveUser.instance.SetName(name);

                if (SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVSetUser(name);
                    SVClient.instance.SVRequestUserData(name);
                    // Clearing these coach flags keeps replies meant for an earlier user from
                    // being applied to this one.
                    SVClient.instance.coachEndReturned = false;
                    SVClient.instance.coachPageReturned = false;
                }

                userChoosed = true;
                break;
            case Section.RemoveUser:
                userToRemove = name;
                questionDlg.Init(mainContentRect, "Are you sure?", "Are you sure you want to remove user " + userToRemove + "?",
                    true, DialogWindow.Type.YesNo);
                questionDlg.Build();
                questionDlg.ShowWindow(true);
                // Starts the two-step confirmation that PassOnGUIPage carries on with.
                removingUser = 1; // Start remove cycle: first time
                break;
            case Section.NewUser:
                Debug.Log("Add user: " + name);

                if (SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    // update the User's name with the input
                    SVClient.instance.SVAddUser(name, string.Empty);
                    if (retrievingUserListAlert == null)
                    {
                        retrievingUserListAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Retrieving a list of users, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
                    }
                }
                else
                {
                    // Without a connection no user can be created, so the form just closes.
                    this.OpenSection(Section.ChooseUser);
                }

                break;
            case Section.ExportUser:
                // The conflict check uses the cached exported list; if it has not arrived yet, the
                // export runs without a prompt.
                if (this.usersAvailableForImport != null && Array.IndexOf(this.usersAvailableForImport, name) >= 0)
                {
                    this.userNameCausingConflict = name;
                    this.userAlreadyExportedAlert = GUIUtilities.Instance.MessageBox(string.Empty, "You already have a user named " + name + " exported. Would you like to overwrite this user?", DialogWindow.Type.YesNo, GUIUtilities.DialogWindowModalityClass.Low, false);
                }
                else
                {
                    ExportUser(name);
                }
                break;
            case Section.ImportUser:
                // Import conflicts are checked against local user names, the opposite side from
                // the export check.
                if (!this.userList.Contains(name))
                {
                    ImportUser(name);
                }
                else
                {
                    this.userNameCausingConflict = name;
                    this.userAlreadyExistsAlert = GUIUtilities.Instance.MessageBox(string.Empty, "You already have a user named " + name + ". Would you like to overwrite this user?", DialogWindow.Type.YesNo, GUIUtilities.DialogWindowModalityClass.Low, false);
                }
                break;
        }
    }


    public override bool Enabled
    {
        get
        {
            return base.Enabled;
        }
        // Both dialogs' IsStatusAlert is set to match the page's enabled state, but only when that
        // state actually changes.
        set
        {
            bool oldEnabled = base.Enabled;
            base.Enabled = value;
            if (base.Enabled != oldEnabled)
            {
                statusDialog.IsStatusAlert = base.Enabled;
                questionDlg.IsStatusAlert = base.Enabled;
            }
        }
    }

    public override void CleanupPage()
    {
        base.CleanupPage();

        // Clears the sensor caption that LayoutPage may have set on the left bar.
        MainMenuLayout.instance.SetLeftBarCaption(string.Empty);
    }

    /// <summary>
    /// Sets each side button's active flag from the section's allowed list, then the clinical and
    /// review-mode conditions in userButtonFlags. Example: ChooseUser, normal mode, no clinical
    /// version gives New and Delete active with Import and Export hidden; in review mode all four
    /// are hidden.
    /// </summary>
    private void UpdateUserButtonsStates()
    {
        SVClient.RunMode runMode = SVClient.RunMode.Normal;
        bool bClinicalVersion = false;

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            runMode = SVClient.instance.GetRunMode();
            bClinicalVersion = SVClient.instance.mClinicalVersion;
        }

        SectionData data;
        UserButtonEnum[] visibleButtons = null;
        bool noSectionData = !sectionDataMap.TryGetValue(this.section, out data);
        if (!noSectionData)
        {
            visibleButtons = data.AllowedButtons;
            // Sections built with header text have an empty allowed list, which becomes null so
            // all side buttons are hidden there.
            if (visibleButtons.Length == 0)
            {
                visibleButtons = null;
            }
        }

        for (int i = (int)(UserButtonEnum.NewUser); i < (int)(UserButtonEnum.Count); i++)
        {
            UserButtonEnum userButton = (UserButtonEnum)i;
            // A section missing from sectionDataMap would show every button before the flag
            // checks; every Section value is in the map.
            bool newActive = noSectionData;

            if (!newActive && visibleButtons != null)
            {
                foreach (var buttonInSection in visibleButtons)
                {
                    if (buttonInSection == userButton)
                    {
                        newActive = true;
                        break;
                    }
                }
            }

            UserButtonFlags flags = UserButtonFlags.None;
            if (userButtonFlags.TryGetValue(userButton, out flags))
            {
                // OR-ing the flag leaves the value unchanged only when that bit is already set, so
                // this is a test for the bit.
                if (newActive && ((flags | UserButtonFlags.RequiresClinicalVersion) == flags))
                {
                    newActive = bClinicalVersion;
                }

                if (newActive && ((flags | UserButtonFlags.NoReviewMode) == flags))
                {
                    newActive = runMode != SVClient.RunMode.Review;
                }
            }

            // A relayout is requested only when visibility changes, because LayoutPage restacks
            // only active buttons.
            if (this.userButton[i].active != newActive)
            {
                this.guiNeedsLayout = true;
                this.userButton[i].active = newActive;
            }
        }
    }

    /// <summary>
    /// Starts an import when connected: shows a waiting message, marks the local list for reload,
    /// and sends the request. PassUpdate closes the message once a user system message appears.
    /// </summary>
    private void ImportUser(string name)
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            this.reloadUserListFromServer = true;
            importInProgressAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Importing, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
            SVClient.instance.SVImportUser(name);
        }
    }

    /// <summary>
    /// Starts an export when connected and shows a waiting message that PassUpdate closes once a
    /// user system message appears; the exported list is then fetched again.
    /// </summary>
    private void ExportUser(string name)
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            exportInProgressAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Exporting, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
            SVClient.instance.SVExportUser(name);
        }
    }
}
