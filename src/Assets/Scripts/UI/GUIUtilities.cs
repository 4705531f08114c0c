using UnityEngine;
using System;
using System.Collections.Generic;
using static Util;

/// <summary>
/// Utility class for allowing dialog windows to send return values to the ones who caused them to pop up.
/// The window in question must have a parameterless method definition that can be called
/// by the sender directly when needed using the following signature:
/// Util.DialogWindowResult &lt;T&gt; method()
/// The return value of type Util.DialogWindowResult&lt;T&gt; will serve as as the holder of the results the
/// dialog window has to provide after being closed. Trying to access the return value before the dialog window
/// had actually been closed is highly likely to cause NullReferenceException error, so a non-blocking approach
/// is better when dealing with this kind of objects.
/// Util.DialogWindowResult&lt;T&gt; objects have a special property IsModal which reflects the "modal" state
/// of the dialog window, that determines if its parent window should be darkened (a.k.a. "disabled"). In most cases
/// this should not be altered after it has been set when a message sender requests a dialog window.
/// Util.DialogWindowResult&lt;T&gt; objects also provide means of setting the parent rect. This allows GUIUtilities
/// to calculate the window position so that it is aware of the window and is able to alter the way it is drawn if
/// needed. The GUIUtilities object is also aware of "modal" windows, so is able to lock the views of all the dialog
/// windows so that only the functional part of code is able to function while the dialog ones are visible nevertheless.
/// </summary>
public class GUIUtilities : MonoBehaviour
{
    /// <summary>
    /// In case anyone needs more than 500 million dialog messages/prompts/other dialog windows,
    /// one should tune this variable up!
    /// </summary>
    private const int maxResultsPerGroup = int.MaxValue / 4;

    /// <summary>
    /// The current priority classes "groups"
    /// </summary>
    private ResultGroup[] resultGroups;

    /// <summary>
    /// Whether any modal dialog window is open
    /// </summary>
    private bool isModal;

    /// <summary>
    /// The static instance of the GUI utilities "object"
    /// </summary>
    private static GameObject instanceObject;

    /// <summary>
    /// Whether this object is the only one active
    /// </summary>
    private bool isActiveInstance;

    
    private GUIUtilities()
    {
        resultGroups = new ResultGroup[(int)DialogWindowModalityClass.Count];
        for (int i = 0; i < (int)DialogWindowModalityClass.Count; i++)
        {
            resultGroups[i] = new ResultGroup((DialogWindowModalityClass)i);
        }
    }

    /// <summary>
    /// The instance controller
    /// </summary>
    private static GUIUtilities instance = null;


    private void OnGUI()
    {
        GUI.depth = 100;
        int i = (int)DialogWindowModalityClass.Count - 1, startLockingIndex = i;
        for (; i >= 0; i--)
        {
            resultGroups[i].Render();
            if (GUI.enabled)
            {
                GUI.enabled = resultGroups[i].ResultCount <= 0;
            }

            if ((resultGroups[i].ModalityClass != DialogWindowModalityClass.Modeless) &&
                (resultGroups[i].ResultCount <= 0))
                startLockingIndex--;

        }
        isModal = startLockingIndex > 0;

    }


    /// <summary>
    /// Gets an instance of the current GUIUtilities object
    /// </summary>
    public static GUIUtilities Instance
    {
        get
        {
            if(instanceObject == null)
            {
                instanceObject = new GameObject("GUIUtilities Instance");
                DontDestroyOnLoad(instanceObject);
                instance = instanceObject.AddComponent(typeof(GUIUtilities)) as GUIUtilities;
                instance.isActiveInstance = true;
            }
            return instance;
        }
    }


    private void Awake()
    {
        if (instance == null)
        {
            instanceObject = this.gameObject;
            DontDestroyOnLoad(instanceObject);
            instance = this;
            isActiveInstance = true;
        }
        else if (!isActiveInstance)
        {
            Debug.Log("Destroying duplicated GUIUtilities object");
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Opens a new message box.
    /// Please note that modal windows of low and normal classes do lock only those dialog windows whose
    /// prioryty is lower the same value as of current window has. If a window of a higher priority is displayed
    /// at that moment, it is NOT locked.
    /// There is only one exception: a window of the priority class High locks all windows regardless from its classes.
    /// Please note, that windows of the class Modeless do not lock anything at all and instead always remove the
    /// "modality" status from the most recently set window of the class Normal.
    /// </summary>
    /// <param name="title">Window title</param>
    /// <param name="message">Message to the user</param>
    /// <param name="dialogType">Dialog window type</param>
    /// <param name="modalityClass">the priority class of the window</param>
    /// <param name="_isModal">Whether the window needs to lock the GUI when it is visible
    /// NOTE: Only windows with dialogType==Type.CustomButtons can be non-modal!!!
    /// </param>
    /// <returns></returns>
    public DialogWindowResult<DialogWindow.ButtonType> MessageBox(
        string title,
        string message,
        DialogWindow.Type dialogType,
        DialogWindowModalityClass modalityClass,
        bool _isModal)
    {
        AdvancedDialogWindowResult result = null;
        int modalityIndex = (int)modalityClass;
        if (modalityClass != DialogWindowModalityClass.Count &&
            resultGroups[modalityIndex].ResultCount < maxResultsPerGroup)
        {
            result = new AdvancedDialogWindowResult(title, message,
                modalityClass, dialogType, _isModal);
            resultGroups[modalityIndex].Add(result);
            IPrivate p = result;
            p.Index = (modalityIndex * maxResultsPerGroup) + (resultGroups[modalityIndex].ResultCount - 1);
            result.ForceDialogWindowCloseHandler +=
                new ExtendedDialogWindowResult<DialogWindow.ButtonType>.
                    OnForceDialogWindowCloseDelegate(OnForceDialogWindowClose);
            if(modalityClass != DialogWindowModalityClass.Modeless) isModal = true;
        }
        return result;
    }


    /// <summary>
    /// Gets fired when dialog windows are closed.
    /// Removes them from internal lists and anullates them, making sure
    /// that they won't be used anymore.
    /// </summary>
    /// <param name="sender">windows that have been closed</param>
    void OnForceDialogWindowClose(IPrivate sender)
    {
        int groupIndex = (int)sender.ModalityClass;
        //Priority class index sanity check
        if (groupIndex >= 0 && groupIndex < resultGroups.Length)
        {
            int index = sender.Index - (groupIndex * maxResultsPerGroup);
            //Element index sanity check
            if(index >= 0 && index < resultGroups[groupIndex].ResultCount)
            {
                resultGroups[groupIndex].RemoveAt(index);
                DetermineIfModal();
            }
        }
    }

    /// <summary>
    /// Whether the instance is modal
    /// </summary>
    public bool IsModal
    {
        get { return isModal; }
        private set { }
    }

    /// <summary>
    /// Resets the global modality state. Needs to be used on scene changes etc.
    /// </summary>
    public void Reset()
    {
        isModal = false;
        for (int i = 0; i < (int)DialogWindowModalityClass.Count; i++)
        {
            resultGroups[i].Clear();
        }

    }

    /// <summary>
    /// Opens a new prompt dialog.
    /// Please note that modal windows of low and normal classes do lock only those dialog windows whose
    /// prioryty is lower the same value as of current window has. If a window of a higher priority is displayed
    /// at that moment, it is NOT locked.
    /// There is only one exception: a window of the priority class High locks all windows regardless from its classes.
    /// Please note, that windows of the class Modeless do not lock anything at all and instead always remove the
    /// "modality" status from the most recently set window of the class Normal.
    /// </summary>
    /// <param name="message">Message to the user</param>
    /// <param name="modalityClass">the priority class of the window</param>
    /// <param name="_isModal">whether the window needs to lock the GUI when it is visible</param>
    /// <returns></returns>
    public DialogWindowResult<int> PromptDialog(
        string title,
        string message,
        DialogWindowModalityClass modalityClass,
        bool _isModal)
    {
        AdvancedPromptDialogResult result = null;
        int modalityIndex = (int)modalityClass;
        if (modalityClass != DialogWindowModalityClass.Count &&
            resultGroups[modalityIndex].ResultCount < maxResultsPerGroup)
        {
            result = new AdvancedPromptDialogResult(title, message,
                modalityClass, _isModal);
            resultGroups[modalityIndex].Add(result);
            IPrivate p = result;
            p.Index = (modalityIndex * maxResultsPerGroup) + (resultGroups[modalityIndex].ResultCount - 1);
            result.ForceDialogWindowCloseHandler +=
                new ExtendedDialogWindowResult<int>.
                    OnForceDialogWindowCloseDelegate(OnForceDialogWindowClose);
            if (modalityClass != DialogWindowModalityClass.Modeless) isModal = true;
        }
        return result;

    }

    /// <summary>
    /// Opens an advanced prompt dialog that has multiple buttons that can have multiple custom titles assigned.
    /// Please note that modal windows of low and normal classes do lock only those dialog windows whose
    /// prioryty is lower the same value as of current window has. If a window of a higher priority is displayed
    /// at that moment, it is NOT locked.
    /// There is only one exception: a window of the priority class High locks all windows regardless from its classes.
    /// Please note, that windows of the class Modeless do not lock anything at all and instead always remove the
    /// "modality" status from the most recently set window of the class Normal.
    /// </summary>
    /// <param name="title">The title of the window</param>
    /// <param name="message">The message to be shown to the user</param>
    /// <param name="modalityClass">the priority class of the window</param>
    /// <param name="_isModal">whether the window needs to lock the GUI when it is visible</param>
    /// <returns></returns>
    public DialogWindowWithPopupsResult<Pair<int, int>> AdvancedPromptDialog(
        string title,
        string message,
        DialogWindowModalityClass modalityClass,
        bool _isModal)
    {
        AdvancedPromptDialogResultWithPopups result = null;
        int modalityIndex = (int)modalityClass;
        if (modalityClass != DialogWindowModalityClass.Count &&
            resultGroups[modalityIndex].ResultCount < maxResultsPerGroup)
        {
            result = new AdvancedPromptDialogResultWithPopups(title, message,
                modalityClass, _isModal);
            resultGroups[modalityIndex].Add(result);
            IPrivate p = result;
            p.Index = (modalityIndex * maxResultsPerGroup) + (resultGroups[modalityIndex].ResultCount - 1);
            result.ForceDialogWindowCloseHandler +=
                new ExtendedDialogWindowWithPopupsResult<Pair<int, int>>.
                        OnForceDialogWindowCloseDelegate(OnForceDialogWindowClose);
            if (modalityClass != DialogWindowModalityClass.Modeless) isModal = true;
        }
        return result;
    }

    /// <summary>
    /// Determines if there are still unclosed message boxes, prompts etc.
    /// </summary>
    private void DetermineIfModal()
    {
        isModal = false;
        for (int i = 0; i < (int)DialogWindowModalityClass.Count; i++)
        {
            if (resultGroups[i].ModalityClass != DialogWindowModalityClass.Modeless &&
                resultGroups[i].ResultCount > 0)
            {
                isModal = true;
                break;
            }
        }
    }

    /// <summary>
    /// Dialog window modality classes (the higher there is a priority, the less modality-aware this
    /// group is). Windows of these classes can lock only the lower priority
    /// classes excluding the Modeless one. The dialog windows of this class
    /// always unlock the above said modality types. Only the additional property
    /// "modality" may still lock the current modality class (setting "modality" states
    /// does not actual actual change the dialog window position in priority
    /// but it does actually lock the appropriate class windows).
    /// </summary>
    public enum DialogWindowModalityClass
    {
        /// <summary>
        /// Lowest priority
        /// </summary>
        Modeless,
        /// <summary>
        /// Low priority, locks all windows of a lower priority
        /// </summary>
        Low,
        /// <summary>
        /// Normal priority, locks all windows of a lower priority
        /// </summary>
        Normal,
        /// <summary>
        /// Highest priority, locks all windows
        /// </summary>
        High,
        /// <summary>
        /// Not an actual modality class, just amount of existing classes
        /// </summary>
        Count,
        ModalToWindowAll = Low, NonModal = Modeless
    }

    /// <summary>
    /// Internal priority class dialog results holder
    /// </summary>
    private struct ResultGroup
    {
        /// <summary>
        /// The priority class of the results group
        /// </summary>
        private DialogWindowModalityClass modalityClass;
        
        /// <summary>
        /// Results themsleves
        /// </summary>
        private List<IPrivate> results;

        /// <summary>
        /// The index of the dialog window where modal states match
        /// </summary>
        private int modalGUIStartIndex;

        /// <summary>
        /// The proper GUI render queue
        /// </summary>
        private List<IPrivate> renderQueue;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="groupModalityClass">modality class</param>
        public ResultGroup(DialogWindowModalityClass groupModalityClass)
        {
            modalityClass = groupModalityClass;
            results = new List<GUIUtilities.IPrivate>();
            renderQueue = new List<GUIUtilities.IPrivate>();
            modalGUIStartIndex = 0;
        }

        /// <summary>
        /// Adds a window to the queue
        /// </summary>
        /// <param name="p">the window to add, which is the IPrivate window object</param>
        public void Add(IPrivate p)
        {
            results.Add(p);
            if (modalGUIStartIndex == 0)
            {
                //there are NO modal windows now, they are all are modeless
                renderQueue.Add(p);
                if (p._IsModal)
                {
                    modalGUIStartIndex = renderQueue.Count - 1;
                }
                //This windows is always in front because it is inserted at the end of
                //an array without modal windows at all
                p.IsTopMost = true;
                if (renderQueue.Count > 1)
                {
                    renderQueue[renderQueue.Count - 2].IsTopMost = false;
                }
            }
            else if (p._IsModal)
            {
                //The window is modal and is to be placed to the very end of the
                //queue since there are non-modal windows before it exist
                renderQueue.Add(p);
                p.IsTopMost = true;
                if (renderQueue.Count > 1)
                {
                    renderQueue[renderQueue.Count - 2].IsTopMost = false;
                }
            }
            else
            {
                //Non-modal window needs to be inserted just before the modality changes
                renderQueue.Insert(modalGUIStartIndex, p);
                modalGUIStartIndex++;
            }
        }


        /// <summary>
        /// Removes window by an index
        /// </summary>
        /// <param name="index">index of the window to remove</param>
        public void RemoveAt(int index)
        {
            if (index >= 0 && index < results.Count)
            {
                results[index].Index = -1;
                results.RemoveAt(index);
                for (int i = results.Count, j = 0; j < i; j++)
                {
                    IPrivate p = results[j]; 
                    if (j >= index)
                        p.Index--;
                }
                Rearrange();
            }
        }


        /// <summary>
        /// Number of windows in the queue
        /// </summary>
        public int ResultCount
        {
            get { return results.Count; }
            private set { }
        }

        /// <summary>
        /// List of windows
        /// </summary>
        /// <param name="index">Index of window to get</param>
        /// <returns>Requested window</returns>
        public IPrivate this[int index]
        {
            get
            {
                IPrivate p = null;
                if (index >= 0 && index < results.Count)
                {
                    p = results[index];
                }
                return p;
            }
            private set { }
        }

        /// <summary>
        /// Clears the queue
        /// </summary>
        public void Clear()
        {
            modalGUIStartIndex = 0;
            results.Clear();
            renderQueue.Clear();
        }


        /// <summary>
        /// Rearranges the rendering queue so that windows will be rendered in a pariticular order
        /// </summary>
        private void Rearrange()
        {
            renderQueue.Clear();
            int index = results.Count;
            for(int i = 0; i < index; i++)
            {
                IPrivate p = results[i];
                if (!p._IsModal)
                {
                    renderQueue.Add(p);
                }
            }
            modalGUIStartIndex = renderQueue.Count;
            if (modalGUIStartIndex > 0)
            {
                renderQueue[modalGUIStartIndex - 1].IsTopMost = true;
            }
            //All non-modal windows have been queried for now
            for (int i = 0; i < index; i++)
            {
                IPrivate p = results[i];
                if (p._IsModal)
                {
                    renderQueue.Add(p);
                }
            }

            if (modalGUIStartIndex == renderQueue.Count)
            {
                modalGUIStartIndex = 0;
            }
            else if(modalGUIStartIndex > 0)
            {
                renderQueue[modalGUIStartIndex - 1].IsTopMost = false;
            }
            else
            {
                renderQueue[renderQueue.Count - 1].IsTopMost = true;
            }
        }


        /// <summary>
        /// Renders the windows
        /// </summary>
        public void Render()
        {
            int i = 0;
            bool prevOne = GUI.enabled;
            while(i < renderQueue.Count)
            {
                if (prevOne)
                {
                    if (i < modalGUIStartIndex)
                    {
                        GUI.enabled = false;
                    }
                    else if (modalGUIStartIndex > 0)
                    {
                        GUI.enabled = (i == renderQueue.Count - 1);
                    }
                }
                bool b = renderQueue[i].OnGUI();
                GUI.enabled = prevOne;
                if(!b)
                {
                    RemoveAt(RenderIndexToActualIndex(i));
                    i = 0;
                }
                else
                {
                    i++;
                }

            }
        }


        /// <summary>
        /// Converts rendering queue index to actual results index
        /// </summary>
        /// <param name="index">index in render queue</param>
        /// <returns>Actual index in results queue</returns>
        private int RenderIndexToActualIndex(int index)
        {
            IPrivate p = renderQueue[index];
            int result = -1;
            for (int i = 0; i < results.Count; i++)
            {
                if(results[i].Index == p.Index)
                {
                    result = i;
                }
            }
            return result;
        }

        /// <summary>
        /// Whether the index is modal or not
        /// </summary>
        public bool IsModal
        {
            get { return modalGUIStartIndex > 0; }
            private set { }
        }

        /// <summary>
        /// The priority (modality) class of the queue
        /// </summary>
        public DialogWindowModalityClass ModalityClass
        {
            get { return modalityClass; }
            private set { }
        }
    }


    /// <summary>
    /// Not-public interface for private objects
    /// </summary>
    private interface IPrivate
    {
        /// <summary>
        /// Renders the window; returns false if the window has been closed
        /// </summary>
        /// <returns>window-closed state</returns>
        bool OnGUI();

        /// <summary>
        /// The window dispatcher index
        /// </summary>
        int Index { set; get; }

        /// <summary>
        /// The class of current window's modality
        /// </summary>
        DialogWindowModalityClass ModalityClass { get; }

        /// <summary>
        /// Whether the window is modal
        /// </summary>
        bool _IsModal { get; }

        /// <summary>
        /// Whether the window is the top window in its priority class
        /// </summary>
        bool IsTopMost { set; get; }
    }


    /// <summary>
    /// Generic dialog window result
    /// </summary>
    public abstract class DialogWindowResultBase<T>
    {
        /// <summary>
        /// The question result
        /// </summary>
        protected T result;

        /// <summary>
        /// Forces the window to close
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// The container rect
        /// </summary>
        public abstract Rect ParentRect { get; set; }

        /// <summary>
        /// Whether the window is modal
        /// </summary>
        public abstract bool IsModal { get; }

        /// <summary>
        /// Current window title
        /// </summary>
        public abstract string Title { get; set; }

        /// <summary>
        /// The question result itself
        /// </summary>
        public T Value { get { return result; } private set { } }
    }


    /// <summary>
    /// For externals - to be passed as the holder of the result
    /// </summary>
    public abstract class DialogWindowResult<T> : DialogWindowResultBase<T>
    {
        /// <summary>
        /// Sets button titles (only windows with dialogType==Type.CustomButtons are allowed to have button titles).
        /// First not-used titles,then the overriding ones are changed, then it falls back to default values.
        /// The buttom titles array must contain at least 3 strings.
        /// </summary>
        /// <param name="buttonTitles">array of the new titles</param>
        public abstract void SetButtonsTitles(string[] buttonTitles);
    }


    /// <summary>
    /// For externals (multiple buttons with multiple options!)
    /// </summary>
    public abstract class DialogWindowWithPopupsResult<T> : DialogWindowResultBase<T>
    {
        /// <summary>
        /// Adds buttons with multiple titles that when pressed will return both the right button and
        /// the option pressed. The order of buttons is always left-to-right outside the window and upper-to-lower
        /// inside the window.
        /// </summary>
        /// <param name="title">Button title</param>
        /// <param name="options">Button options that the button will display when pressed</param>
        public abstract void AddButton(string title, string[] options);

        /// <summary>
        /// Sets the title of a custon button - first not-used titles,then the overriding ones are changed, then it falls back to default values.
        /// </summary>
        /// <param name="buttonIndex">target button index</param>
        /// <param name="title">new title</param>
        public abstract void SetButtonTitle(int buttonIndex, string title);
    }


    /// <summary>
    /// For internal usage
    /// </summary>
    private abstract class ExtendedDialogWindowResult<T> : DialogWindowResult<T>, IPrivate
    {
        /// <summary>
        /// The actual window ID is equal to (windowIDOffset + index) if index is greater than or
        /// equal to zero. This is not actual otherwise.
        /// </summary>
        protected const int windowIDOffset = 10;

        /// <summary>
        /// The index of the window in its priority class surface
        /// </summary>
        protected int index = -1;

        /// <summary>
        /// The container rect
        /// </summary>
        protected Rect parentRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// The priority class of the window
        /// </summary>
        protected DialogWindowModalityClass modalityClass = DialogWindowModalityClass.Count;


        /// <summary>
        /// Window close notification handler
        /// </summary>
        public delegate void OnForceDialogWindowCloseDelegate(IPrivate sender);

        /// <summary>
        /// Event that needs to be fired when the window has been removed
        /// </summary>
        public event OnForceDialogWindowCloseDelegate ForceDialogWindowCloseHandler;

        
        /// <summary>
        /// The priority class of the window
        /// </summary>
        DialogWindowModalityClass IPrivate.ModalityClass
        {
            get { return modalityClass; }
        }

        /// <summary>
        /// Whether the window is modal
        /// </summary>
        bool IPrivate._IsModal
        {
            get { return IsModal; }
        }

        /// <summary>
        /// The index of the current window is being requested.
        /// OnIndexSet also gets called when the index is changed.
        /// </summary>
        int IPrivate.Index 
        {
            get { return index; }
            set
            {
                if (index != value)
                {
                    index = value;
                    OnIndexSet();
                }
            }
        }

        /// <summary>
        /// Whether the window is the top-most one in its group by modality
        /// </summary>
        bool IPrivate.IsTopMost
        {
            get { return IsTopMost; }
            set { IsTopMost = value; }
        }

        /// <summary>
        /// Renders the GUI
        /// </summary>
        /// <returns>If false is returned, the window has been closed)</returns>
        bool IPrivate.OnGUI()
        {
            return Render();
        }

        /// <summary>
        /// Forces the window to close
        /// </summary>
        public override void Close()
        {
            if (ForceDialogWindowCloseHandler != null) ForceDialogWindowCloseHandler(this);
        }

        /// <summary>
        /// Current window is the top-most one in its group by modality
        /// </summary>
        protected abstract bool IsTopMost { set; get; }

        /// <summary>
        /// Rendering routine
        /// </summary>
        /// <returns>false if the window has been closed and needs to be removed</returns>
        protected abstract bool Render();

        /// <summary>
        /// Index changed event handler
        /// </summary>
        protected abstract void OnIndexSet();
    }


    /// <summary>
    /// For internal use only.
    /// </summary>
    private abstract class ExtendedDialogWindowWithPopupsResult<T> : DialogWindowWithPopupsResult<T>, IPrivate
    {
        /// <summary>
        /// The actual window ID is equal to (windowIDOffset + index) if index is greater than or
        /// equal to zero. This is not actual otherwise.
        /// </summary>
        protected const int windowIDOffset = 10;

        /// <summary>
        /// The index of the window in its priority class surface
        /// </summary>
        protected int index = -1;

        /// <summary>
        /// The container rect
        /// </summary>
        protected Rect parentRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// The priority class of the window
        /// </summary>
        protected DialogWindowModalityClass modalityClass = DialogWindowModalityClass.Count;


        /// <summary>
        /// Window close notification handler
        /// </summary>
        public delegate void OnForceDialogWindowCloseDelegate(IPrivate sender);

        /// <summary>
        /// Event that needs to be fired when the window has been removed
        /// </summary>
        public event OnForceDialogWindowCloseDelegate ForceDialogWindowCloseHandler;


        /// <summary>
        /// The priority class of the window
        /// </summary>
        DialogWindowModalityClass IPrivate.ModalityClass
        {
            get { return modalityClass; }
        }

        /// <summary>
        /// Whether the window is modal
        /// </summary>
        bool IPrivate._IsModal
        {
            get { return IsModal; }
        }

        /// <summary>
        /// The index of the current window is being requested.
        /// OnIndexSet also gets called when the index is changed.
        /// </summary>
        int IPrivate.Index
        {
            get { return index; }
            set
            {
                if (index != value)
                {
                    index = value;
                    OnIndexSet();
                }
            }
        }

        /// <summary>
        /// Whether the window is the top-most one in its group by modality
        /// </summary>
        bool IPrivate.IsTopMost
        {
            get { return IsTopMost; }
            set { IsTopMost = value; }
        }

        /// <summary>
        /// Renders the GUI
        /// </summary>
        /// <returns>If false is returned, the window has been closed)</returns>
        bool IPrivate.OnGUI()
        {
            return Render();
        }

        /// <summary>
        /// Forces the window to close
        /// </summary>
        public override void Close()
        {
            if (ForceDialogWindowCloseHandler != null) ForceDialogWindowCloseHandler(this);
        }

        /// <summary>
        /// Current window is the top-most one in its group by modality
        /// </summary>
        protected abstract bool IsTopMost { set; get; }

        /// <summary>
        /// Rendering routine
        /// </summary>
        /// <returns>false if the window has been closed and needs to be removed</returns>
        protected abstract bool Render();

        /// <summary>
        /// Index changed event handler
        /// </summary>
        protected abstract void OnIndexSet();
    }


    private class AdvancedDialogWindowResult : ExtendedDialogWindowResult<DialogWindow.ButtonType>
    {
        /// <summary>
        /// Dialog window
        /// </summary>
        protected CustomDialogWindow dlgWindow;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title">window title</param>
        /// <param name="message">message to the user</param>
        /// <param name="dialogType">type of the dialog window</param>
        public AdvancedDialogWindowResult(
            string title, 
            string message,
            DialogWindowModalityClass _modalityClass,
            DialogWindow.Type dialogType,
            bool isModal)
        {
            modalityClass = _modalityClass;
            result = DialogWindow.ButtonType.Unknown;
            dlgWindow = new CustomDialogWindow();
            parentRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
            dlgWindow.Init(parentRect, title, message, isModal, dialogType);
            dlgWindow.Build();
            dlgWindow.ShowWindow(true);
        }

        /// <summary>
        /// Sets button titles (only windows with dialogType==Type.CustomButtons are allowed to have button titles).
        /// First not-used titles,then the overriding ones are changed, then it falls back to default values.
        /// The buttom titles array must contain at least 3 strings.
        /// </summary>
        /// <param name="buttonTitles">array of the new titles</param>
        public override void SetButtonsTitles(string[] buttonTitles)
        {
            if (index >= 0)
            {
                if (buttonTitles != null)
                {
                    if (buttonTitles.Length >= 3)
                    {
                        bool oldFrontState = dlgWindow.IsFront;
                        dlgWindow.Init(parentRect, dlgWindow.Title, dlgWindow.Message, dlgWindow.IsModal, 
                            dlgWindow.DialogType);
                        dlgWindow.SetButtonsText(buttonTitles[0], buttonTitles[1], buttonTitles[2]);
                        dlgWindow.Build();
                        dlgWindow.IsFront = oldFrontState;
                    }
                    else
                        Debug.LogError("There must be at least 3 titles in the array!");
                }
                else
                    Debug.LogError("Null reference!");
            }
            else
                Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
        }

        /// <summary>
        /// The container rect
        /// </summary>
        public override Rect ParentRect
        {
            get { return parentRect; }
            set 
            {
                if (index >= 0)
                {
                    bool goset = (Mathf.FloorToInt(value.x) != Mathf.FloorToInt(parentRect.x));
                    if (!goset) goset = (Mathf.FloorToInt(value.y) != Mathf.FloorToInt(parentRect.y));
                    if (!goset) goset = (Mathf.FloorToInt(value.width) != Mathf.FloorToInt(parentRect.width));
                    if (!goset) goset = (Mathf.FloorToInt(value.height) != Mathf.FloorToInt(parentRect.height));
                    if (goset)
                    {
                        parentRect = value;
                        bool oldFrontState = dlgWindow.IsFront;
                        dlgWindow.Init(parentRect, dlgWindow.Title, dlgWindow.Message,
                            dlgWindow.IsModal, dlgWindow.DialogType);
                        dlgWindow.Build();
                        dlgWindow.IsFront = oldFrontState;
                    }
                }
                else
                    Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
            }
        }

        /// <summary>
        /// Current window title
        /// </summary>
        public override string Title
        {
            get { return dlgWindow != null ? dlgWindow.Title : string.Empty; }
            set
            {
                if (index >= 0)
                {
                    bool oldFrontState = dlgWindow.IsFront;
                    dlgWindow.Init(parentRect, value, dlgWindow.Message, dlgWindow.IsModal,
                        dlgWindow.DialogType);
                    dlgWindow.Build();
                    dlgWindow.IsFront = oldFrontState;
                }
                else
                    Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
            }
        }


        /// <summary>
        /// Renders the window
        /// </summary>
        /// <returns>false if the window has been closed</returns>
        protected override bool Render()
        {
            result = dlgWindow.GUIWindow();
            return result == DialogWindow.ButtonType.Unknown;
        }
        
        /// <summary>
        /// Whether the window is modal
        /// </summary>
        public override bool IsModal
        {
            get { return dlgWindow.IsModal; }
        }


        /// <summary>
        /// Index changed handler
        /// </summary>
        protected override void OnIndexSet()
        {
            dlgWindow.WindowID = windowIDOffset + index; 
        }


        /// <summary>
        /// Whether the window is the group's top most one
        /// </summary>
        protected override bool IsTopMost
        {
            get { return dlgWindow.IsFront; }
            set { dlgWindow.IsFront = value; }
        }


    }

    /// <summary>
    /// Custom dialog window
    /// </summary>
    private class CustomDialogWindow : DialogWindow
    {
        /// <summary>
        /// Whether the window should be moved to the front
        /// </summary>
        protected bool bringToFrontAndFocus;

        /// <summary>
        /// The actual window ID
        /// </summary>
        protected int actualWindowID = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomDialogWindow()
            : base()
        {
        }

        /// <summary>
        /// Whether the window is a front one
        /// </summary>
        public bool IsFront
        {
            get
            {
                return bringToFront;
            }
            set
            {
                bringToFront = value;
                bringToFrontAndFocus = value;
            }
        }

        /// <summary>
        /// Window GUI procedure
        /// </summary>
        /// <returns>button pressed</returns>
        public override ButtonType GUIWindow()
        {
            if (!show)
                return ButtonType.Unknown;
            if (needsLayout)
            {
                Layout();
                needsLayout = false;
            }
            windowRect = GUI.Window(actualWindowID, windowRect, WindowFunc, title, windowStyle);

            if (pressedButton != ButtonType.Unknown)
                show = false;

            return pressedButton;
        }

        /// <summary>
        /// Window initializer + some internal stuff for custom window overrides
        /// </summary>
        /// <param name="_mainRect">parent rect</param>
        /// <param name="_title">window title</param>
        /// <param name="_message">message to the user</param>
        /// <param name="_isModal">whether the window is modal</param>
        /// <param name="_dialogType">type of the dialog window</param>
        public new void Init(Rect _mainRect, string _title, string _message,
                                       bool _isModal, Type _dialogType)
        {
            if (_dialogType == Type.CustomButtons)
            {
                //Workaround setting isModal normally affecting parent rect
                isModal = !_isModal;
            }
            base.Init(_mainRect, _title, _message, _isModal, _dialogType);
            if (_dialogType == Type.CustomButtons)
            {
                //Actual modal state
                isModal = _isModal;
            }
            bringToFront = false;
            bringToFrontAndFocus = false;
        }


        /// <summary>
        /// Window ID
        /// </summary>
        public int WindowID
        {
            set { actualWindowID = value; }
            get { return actualWindowID; }
        }

        /// <summary>
        /// Dialog window internal procedure which was made overridable.
        /// Needs to know if the window wants to be focused so that it's immidietly brought to the top
        /// when the need arises.
        /// </summary>
        /// <param name="id">window ID</param>
        protected override void WindowFunc(int id)
        {
            if (bringToFrontAndFocus)
            {
                GUI.BringWindowToFront(id);
                GUI.FocusWindow(id);
                bringToFrontAndFocus = false;
            }
            base.WindowFunc(id);
        }

    }


    private class AdvancedPromptDialogResult : ExtendedDialogWindowResult<int>
    {
        /// <summary>
        /// Prompt dialog window
        /// </summary>
        protected CustomPromptDialog dlgWindow;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title">window title</param>
        /// <param name="message">message to the user</param>
        public AdvancedPromptDialogResult(
            string title,
            string message,
            DialogWindowModalityClass _modalityClass,
            bool isModal)
        {
            result = -1;
            modalityClass = _modalityClass;
            dlgWindow = new CustomPromptDialog();
            parentRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
            dlgWindow.Title = title;
            dlgWindow.Text = message;
            dlgWindow.Visible = true;
            dlgWindow.Modal = isModal;
        }

        /// <summary>
        /// Sets the buttons titles for the window replacing all previous ones.
        /// Be careful with this method as it can significantly break the compatibility
        /// between the button texts and their results!
        /// </summary>
        /// <param name="buttonTitles">array of new titles</param>
        public override void SetButtonsTitles(string[] buttonTitles)
        {
            if (index >= 0)
            {
                if (buttonTitles != null)
                {
                    dlgWindow.RemoveAllButtons();
                    for (int i = 0; i < buttonTitles.Length; i++)
                    {
                        dlgWindow.AddButton<int>(buttonTitles[i], i);
                    }
                }
                else
                    Debug.LogError("Null reference!");
            }
            else
                Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
        }

        /// <summary>
        /// The container rect
        /// </summary>
        public override Rect ParentRect
        {
            get { return parentRect; }
            set
            {
                if (index >= 0)
                {
                    parentRect = value;
                }
                else
                    Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
            }
        }

        /// <summary>
        /// Renders the window
        /// </summary>
        /// <returns>false if the window has been closed</returns>
        protected override bool Render()
        {
            var answer = (int?)dlgWindow.Render();
            bool result = true;
            if (answer != null)
            {
                this.result = (int)answer;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Current window title
        /// </summary>
        public override string Title
        {
            get { return dlgWindow != null ? dlgWindow.Title : string.Empty; }
            set
            {
                if (index >= 0)
                {
                    dlgWindow.Title = value;
                }
                else
                    Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
            }
        }

        /// <summary>
        /// Whether the window is modal
        /// </summary>
        public override bool IsModal
        {
            get { return dlgWindow.Modal; }
        }

        /// <summary>
        /// Index changed handler
        /// </summary>
        protected override void OnIndexSet()
        {
            dlgWindow.WindowID = windowIDOffset + index;
        }

        /// <summary>
        /// Whether the window is the group's top most one
        /// </summary>
        protected override bool IsTopMost
        {
            get { return dlgWindow.IsFront; }
            set { dlgWindow.IsFront = value; }
        }
    }


    /// <summary>
    /// Custom prompt wondow
    /// </summary>
    private class CustomPromptDialog : AdvancedPromptDialog
    {
        /// <summary>
        /// Whether the window needs to be brougth to front and receive focus 
        /// </summary>
        protected bool bringToFrontAndFocus = false;

        /// <summary>
        /// Whether the window is in its group's front
        /// </summary>
        protected bool bringToFront = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomPromptDialog()
            : base()
        {
        }

        /// <summary>
        /// The window ID
        /// </summary>
        public int WindowID
        {
            get { return this.windowID; }
            set { this.windowID = value; }
        }

        /// <summary>
        /// On pre render handler
        /// </summary>
        protected override void OnWindowPreRender()
        {
            if (bringToFrontAndFocus)
            {
                GUI.BringWindowToFront(windowID);
                GUI.FocusWindow(windowID);
                bringToFrontAndFocus = false;
            }
            base.OnWindowPreRender();
        }

        /// <summary>
        /// Whether the window is a front one
        /// </summary>
        public bool IsFront
        {
            get
            {
                return bringToFront;
            }
            set
            {
                bringToFront = value;
                bringToFrontAndFocus = value;
            }
        }
    }


    private class AdvancedPromptDialogResultWithPopups : ExtendedDialogWindowWithPopupsResult<Pair<int, int>>
    {
        /// <summary>
        /// Prompt dialog window
        /// </summary>
        protected CustomPromptDialog dlgWindow;

        /// <summary>
        /// The total amount of buttons added
        /// </summary>
        protected int buttonCount;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title">window title</param>
        /// <param name="message">message to the user</param>
        public AdvancedPromptDialogResultWithPopups(
            string title,
            string message,
            DialogWindowModalityClass _modalityClass,
            bool isModal)
        {
            modalityClass = _modalityClass;
            result = new Pair<int, int>(-1, -1);
            dlgWindow = new CustomPromptDialog();
            parentRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
            dlgWindow.Title = title;
            dlgWindow.Text = message;
            dlgWindow.Visible = true;
            dlgWindow.Modal = isModal;
        }

        /// <summary>
        /// Adds pop-up button. When pressed, this button will show the popup with options.
        /// </summary>
        /// <param name="title">button caption</param>
        /// <param name="options">pop-up options</param>
        public override void AddButton(string title, string[] options)
        {
            if (index >= 0)
            {
                dlgWindow.AddButton<int>(title, options, buttonCount);
                buttonCount++;
            }
            else
                Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
        }

        /// <summary>
        /// Sets the title of a custon button - first not-used titles,then the overriding ones are changed, then it falls back to default values.
        /// </summary>
        /// <param name="buttonIndex">target button index</param>
        /// <param name="title">new title</param>
        public override void SetButtonTitle(int buttonIndex, string title)
        {
            if (index >= 0)
            {
                dlgWindow.SetButtonTitle(buttonIndex, title);
            }
            else
                Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
        }


        /// <summary>
        /// The container rect
        /// </summary>
        public override Rect ParentRect
        {
            get { return parentRect; }
            set
            {
                if (index >= 0)
                {
                    parentRect = value;
                }
                else
                    Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
            }
        }

        /// <summary>
        /// Renders the GUI
        /// </summary>
        /// <returns><b>true</b> if the window is still active or <b>false</b> otherwise</returns>
        protected override bool Render()
        {
            var answer = (int?)dlgWindow.Render();
            bool result = true;
            if (answer != null)
            {
                this.result.First = (int)answer;
                this.result.Second = dlgWindow.SelectedOptionIndex;
                result = (this.result.Second >= 0);
            }
            return result;
        }

        /// <summary>
        /// Whether the window is modal
        /// </summary>
        public override bool IsModal
        {
            get { return dlgWindow.Modal; }
        }

        /// <summary>
        /// The window title
        /// </summary>
        public override string Title
        {
            get { return dlgWindow != null ? dlgWindow.Title : string.Empty; }
            set 
            {
                if (index >= 0)
                {
                    dlgWindow.Title = value;
                }
                else
                    Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
            }
        }

        /// <summary>
        /// Index changed handler
        /// </summary>
        protected override void OnIndexSet()
        {
            dlgWindow.WindowID = windowIDOffset + index;
        }

        /// <summary>
        /// Whether the window is the group's top most one
        /// </summary>
        protected override bool IsTopMost
        {
            get { return dlgWindow.IsFront; }
            set { dlgWindow.IsFront = value; }
        }
    }
}
