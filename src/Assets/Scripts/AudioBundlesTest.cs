using UnityEngine;

using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

[RequireComponent(typeof(AudioPlayer))]
public class AudioBundlesTest : MonoBehaviour
{
  protected enum Page
  {
    None,
    Loading,
    ChooseBundle,
    ChooseAsset,
    AudioPlayer
  };

  #region Singleton instance
  protected static AudioBundlesTest instance = null;
  public static AudioBundlesTest Instance
  {
    get
    {
      if (instance == null)
      {
        // Find the persistent main camera
        GameObject mainCamera = GameObject.Find("/Main Camera");
        if (mainCamera != null)
          instance = mainCamera.AddComponent(typeof(AudioBundlesTest)) as AudioBundlesTest;
        else
          Debug.LogError("Missing main camera object!");
      }
      return instance;
    }
  }
  #endregion
  
  #region Layout parameters
  protected const int bundleURLTextFieldFontSize = 18;
  protected static readonly float vMargin = 5;
  protected static readonly float hMargin = 12;
  protected const float bundleURLTextFieldPercentHeight = 0.2f;
  protected static readonly float bundleURLContainerPercentHeight = 0.5f;
  protected static readonly float bundleURLContainerPercentWidth = 0.6f;
  protected static readonly float nextButtonPercentHeight = 0.08f;
  protected const int loadingMessageFontSize = 18;
  protected const string loadingMessage = "loading, please wait...";
  protected static readonly Color progressBarFillColor = Color.yellow;
  #endregion
  
  #region Variables and fields
  // UI
  protected Page currentPage = Page.ChooseBundle;
  protected Page previousPage;
  protected PushButton nextButton = new PushButton();
  protected PushButton backButton = new PushButton();
  protected ToggleButton selectedBundleButton; // will be non-null if there's exactly one selected button in bundleURLContainer
  protected bool needsLayout = true; // if true, OnGUI will re-layout itself
  protected string currentBundleURL = string.Empty;
  protected GUIStyle bundleURLTextFieldStyle;
  protected Font originalBundleURLTextFieldFont;
  protected Rect bundleURLTextFieldRect = new Rect(0, 0, 0, 0);
  protected SVGUIElementContainerView bundleURLContainer = new SVGUIElementContainerView();
  protected SVGUIElementContainerView assetContainer = new SVGUIElementContainerView();
  protected int lastScreenWidth = 0; // if width or height has changed, we'll re-layout the GUI
  protected int lastScreenHeight = 0;
  protected List<string> bundleURLs = new List<string>();
  // Loading page
  protected GUIStyle loadingMessageStyle = new GUIStyle();
  protected float loadingProgress = 0;
  protected Rect progressBarRect = new Rect(0, 0, 0, 0);
  protected Texture progressBarTexture;
  protected Rect loadingMessageRect = new Rect(0, 0, 0, 0);
  // Available assets page
  protected string bundleStatus = string.Empty;
  // AssetBundle related fields
  protected AssetBundleManager.AssetBundleRequestResult<string[]> bundleLoadRequestResult;
  protected AssetBundleManager.AssetBundleRequestResult<UnityEngine.Object> assetLoadRequestResult;
  // other states
  protected ToggleButton selectedAssetButton; // non-null if an asset in assetContainer is selected
  protected AudioPlayer audioPlayer;
  protected const float delay = 1.0f; // after loading completes, wait for a little while before going to the next page: this will facilitate user orientation
  protected float delayTimer = 0;
  
  protected string currentWorkingDirectory = string.Empty;
  protected const string bundlesDirectoryName = "Packages"; // we will look for streamingAssets in this directory if available
  
  #endregion
  
  #region Main methods
  // Make this a private singleton constructor: we musn't instantiate this class in any other way than through the Instance property
  protected AudioBundlesTest()
  {}
  
  private void Awake()
  {
    // Ensure that only one instance of this class exists in the scene
    if (instance != null)
    {
      Debug.Log("Destroying duplicated AudioBundlesTest object");
      Destroy(this);
    }
  }
  
  private void Start()
  {
    // Build button...
    bundleURLContainer.InterElementSpacing = new Vector2(0, 0);
    bundleURLContainer.ElementSelectionCallback = OnElementClicked;
    bundleURLContainer.AllowHorizontalScrolling = true;
    bundleURLContainer.MaxColumnCount = 1;
    
    assetContainer.InterElementSpacing = new Vector2(0, 0);
    assetContainer.ElementSelectionCallback = OnElementClicked;
    assetContainer.AllowHorizontalScrolling = true;
    assetContainer.MaxColumnCount = 1;
    
    nextButton.Title = "Next";
    backButton.Title = "Back";
    backButton.Visible = false;
    
    loadingMessageStyle.font = Resources.Load("Fonts/DIN " + loadingMessageFontSize) as Font;
    loadingMessageStyle.normal.textColor = Color.white;
    loadingMessageStyle.clipping = TextClipping.Overflow;
    loadingMessageStyle.alignment = TextAnchor.MiddleCenter;
    
    // Compute how much space the loading message needs to display itself
    Vector2 loadingMessageSize = loadingMessageStyle.CalcSize(new GUIContent(AudioBundlesTest.loadingMessage));
    loadingMessageRect.width = loadingMessageSize.x;
    loadingMessageRect.height = loadingMessageSize.y;
    
    // Copy this size rectangle as the progress bar rectangle
    progressBarRect = loadingMessageRect;
    
    // Load the gui/white texture, which is the blank texture used to display the progress bar
    progressBarTexture = Resources.Load("gui/white", typeof(Texture)) as Texture;
    
    // Get a reference to the AudioPlayer component
    audioPlayer = gameObject.GetComponent("AudioPlayer") as AudioPlayer;
    audioPlayer.Init();
  }
  
  private void Update()
  {
    if (SVClient.instance != null && SVClient.instance.IsConnected())
    {
      // Get the result of the GetWorkingDirectory() query
      SVClient.RequestResult<string> result = SVClient.instance.SVGetWorkingDirectory();
      if (result.IsComplete)
      {
        if ((string)result != currentWorkingDirectory)
        {
          currentWorkingDirectory = (string)result;
          
          Debug.Log("New working directory is " + currentWorkingDirectory);
          
          // Look for bundle files in the bundles directory of the working directory
          string streamingAssetsPath = Path.Combine(currentWorkingDirectory, bundlesDirectoryName);
          Debug.Log("Going to start looking for audio bundles in '" + streamingAssetsPath + "' directory");
          try
          {
            string[] assetFiles = Directory.GetFiles(streamingAssetsPath, "*.unity3d");
            for (int i = 0; i < assetFiles.Length; i++)
            {
              string uri = "file://" + assetFiles[i];
              Debug.Log("Have discovered a bundle at " + uri);
              
              if (!bundleURLs.Contains(uri))
              {
                ToggleButton button = new ToggleButton(false);
                button.Title = uri;
                button.AutoFitsByWidth = true;
                button.AutoFitsByHeight = true;
                button.ToggleChangesBackground = true;
                bundleURLContainer.AddElement(button);
                bundleURLs.Add(uri);
              
                needsLayout = true;
              }
            }
          }
          catch (Exception e)
          {
            Debug.LogError(e.Message);
          }
        }
      }
    }
    
    if (currentPage == Page.Loading)
    {
      if (previousPage == Page.ChooseBundle)
      {
        if (bundleLoadRequestResult.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready)
        {
          delayTimer += Time.deltaTime;
          
          if (delayTimer >= delay)
          {
            delayTimer = 0;
            AssetBundleManager.Instance.CurrentWorkingBundleURL = currentBundleURL;
            currentPage = Page.ChooseAsset;
            needsLayout = true;
            nextButton.Visible = true;
            backButton.Visible = true;
        
            // Show the bundle usage status
            if (bundleLoadRequestResult.ResultValue == null || bundleLoadRequestResult.ResultValue.Length == 0)
            {
              bundleStatus = "This bundle contains no assets.";
            }
            else
            {
              bundleStatus = "This bundle contains " + bundleLoadRequestResult.ResultValue.Length + " assets.";
            }
        
            // Add available assets buttons
            assetContainer.RemoveAll();
            if (bundleLoadRequestResult.ResultValue != null)
            {
              for (int i = 0; i < bundleLoadRequestResult.ResultValue.Length; i++)
              {
                ToggleButton button = new ToggleButton(false);
                button.Title = bundleLoadRequestResult.ResultValue[i];
                button.AutoFitsByWidth = true;
                button.AutoFitsByHeight = true;
                button.ToggleChangesBackground = true;
                assetContainer.AddElement(button);
              }
            }
          }
        }
        
        // Download progress
        loadingProgress = bundleLoadRequestResult.Progress;
      }
      else if (previousPage == Page.ChooseAsset)
      {
        if (assetLoadRequestResult.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready)
        {
          delayTimer += Time.deltaTime;
          
          if (delayTimer >= delay)
          {
            delayTimer = 0;
            
            if (assetLoadRequestResult.ResultValue is AudioClip)
            {
              audioPlayer.PlayFile(assetLoadRequestResult.ResultValue as AudioClip);
              audioPlayer.Seek(0);
              
              currentPage = Page.AudioPlayer;
              needsLayout = true;
              nextButton.Visible = false;
              backButton.Visible = true;
            }
            else
            {
              Debug.LogError("The loaded asset is not an audio clip!");
            }
          }
        }
        
        // Download progress
        loadingProgress = assetLoadRequestResult.Progress;
      }
    }
  }

  private void OnGUI()
  {
    // Create or reset the GUIStyle that will be used to display the URL textfield
    if (bundleURLTextFieldStyle == null)
    {
      bundleURLTextFieldStyle = new GUIStyle(GUI.skin.textField);
      bundleURLTextFieldStyle.font = Resources.Load("Fonts/DIN " + bundleURLTextFieldFontSize) as Font;
      bundleURLTextFieldStyle.normal.textColor = Color.white;
      bundleURLTextFieldStyle.clipping = TextClipping.Clip;
      bundleURLTextFieldStyle.alignment = TextAnchor.LowerLeft;
      
      originalBundleURLTextFieldFont = bundleURLTextFieldStyle.font;
    }
    
    if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
    {
      needsLayout = true;
      lastScreenWidth = Screen.width;
      lastScreenHeight = Screen.height;
    }
    
    if (needsLayout)
    {
      Layout();
      needsLayout = false;
    }
    
    // Pass on events
    SVGUIElement.State state = nextButton.OnGUI ();
    bool nextButtonClicked = (state == SVGUIElement.State.Active);
    
    state = backButton.OnGUI ();
    bool backButtonClicked = (state == SVGUIElement.State.Active);
    
    switch (currentPage)
    {
    case Page.Loading:
      GUI.Label(loadingMessageRect, AudioBundlesTest.loadingMessage, loadingMessageStyle);
      GUI.Box(progressBarRect, string.Empty);
      if (loadingProgress > 0)
      {
        Color oldColor = GUI.color;
        GUI.color = progressBarFillColor;
        Rect progressBarFillRect = progressBarRect;
        progressBarFillRect.x += 2;
        progressBarFillRect.width -= 4;
        progressBarFillRect.y += 2;
        progressBarFillRect.height -= 4;
        progressBarFillRect.width *= loadingProgress;
        GUI.DrawTexture(progressBarFillRect, progressBarTexture);
        GUI.color = oldColor;
      }
      if (backButtonClicked)
      {
        switch (previousPage)
        {
        case Page.ChooseBundle:
          previousPage = Page.None;
          currentPage = Page.ChooseBundle;
          needsLayout = true;
          nextButton.Visible = true;
          backButton.Visible = false;
          break;
          
        case Page.ChooseAsset:
          previousPage = Page.ChooseBundle;
          currentPage = Page.ChooseAsset;
          needsLayout = true;
          nextButton.Visible = true;
          backButton.Visible = true;
          break;
        }
      }
      break;
      
    case Page.ChooseBundle:
      {
        currentBundleURL = GUI.TextField(bundleURLTextFieldRect, currentBundleURL, bundleURLTextFieldStyle);
        
        // Draw a dummy box to denote the span of the asset button container, since this container may not always be visible
        if (bundleURLContainer.ElementCount == 0)
        {
          GUI.Box(bundleURLContainer.Frame, string.Empty);
        }
        bundleURLContainer.PassOnGUI();
        
        if (nextButtonClicked)
        {
          if (currentBundleURL.Length != 0)
          {
            previousPage = currentPage;
            currentPage = Page.Loading;
            needsLayout = true;
            
            // Create the bundle load request result IF the bundle URL didn't exist before
            // Mark the new button as selected
            if (!bundleURLs.Contains(currentBundleURL))
            {
              ToggleButton button = new ToggleButton(true);
              button.Title = currentBundleURL;
              button.AutoFitsByWidth = true;
              button.AutoFitsByHeight = true;
              button.ToggleChangesBackground = true;
              bundleURLContainer.AddElement(button);
              bundleURLs.Add(currentBundleURL);
              if (selectedBundleButton != null)
              {
                selectedBundleButton.Toggle();
              }
              selectedBundleButton = button;
            }
            
            nextButton.Visible = false;
            backButton.Visible = true;
            
            bundleLoadRequestResult = AssetBundleManager.Instance.LoadBundle(currentBundleURL);
          }
        }
        break;
      }
      
    case Page.ChooseAsset:
      {
        GUI.Label(bundleURLTextFieldRect, bundleStatus, bundleURLTextFieldStyle);
        
        // Draw a dummy box to denote the span of the asset button container, since this container may not always be visible
        if (assetContainer.ElementCount == 0)
        {
          GUI.Box(assetContainer.Frame, string.Empty);
        }
        
        assetContainer.PassOnGUI();
        
        if (nextButtonClicked && selectedAssetButton != null)
        {
          // Load the asset
          
          previousPage = currentPage;
          currentPage = Page.Loading;
          needsLayout = true;
          nextButton.Visible = false;
          backButton.Visible = true;
          
          assetLoadRequestResult = AssetBundleManager.Instance.LoadAssetAsync(selectedAssetButton.Title);
        }
        
        if (backButtonClicked)
        {
          previousPage = Page.None;
          currentPage = Page.ChooseBundle;
          needsLayout = true;
          nextButton.Visible = true;
          backButton.Visible = false;
          selectedAssetButton = null;
        }
      }
      break;
      
    case Page.AudioPlayer:
      {
        audioPlayer.PassOnGUI();
        
        // back button handling
        if (backButtonClicked)
        {
          previousPage = Page.ChooseBundle;
          currentPage = Page.ChooseAsset;
          needsLayout = true;
          nextButton.Visible = true;
          backButton.Visible = true;
          audioPlayer.Stop(true);
        }
      }
      break;
    }
  }
  #endregion
  
  #region Tools methods
  protected void Layout()
  {
    switch (currentPage)
    {
    case Page.Loading:
      // Center the loading message GUI rectangle within the screen
      loadingMessageRect.x = (Screen.width - loadingMessageRect.width) / 2;
      
      // Similarly, center the progress bar GUI rectangle within the screen
      progressBarRect.x = (Screen.width - progressBarRect.width) / 2;
      
      // Vertically, the loading message follows the progress bar and both are vertically centered
      float progressBarAndLoadingMessageHeight = progressBarRect.height + AudioBundlesTest.vMargin + loadingMessageRect.height;
      loadingMessageRect.y = (Screen.height - progressBarAndLoadingMessageHeight) / 2;
      
      progressBarRect.y = (loadingMessageRect.y + loadingMessageRect.height) + AudioBundlesTest.vMargin;
      break;
      
    case Page.ChooseBundle:
      {
        // Lay out the URL label and text field
        bundleURLTextFieldRect.height = AudioBundlesTest.bundleURLTextFieldPercentHeight * (Screen.height - 2 * AudioBundlesTest.vMargin);
        bundleURLTextFieldRect.width = AudioBundlesTest.bundleURLContainerPercentWidth * (Screen.width - 2 * AudioBundlesTest.hMargin);
        
        // First determine how much vertical space the label needs to display itself
        bundleURLTextFieldStyle.font = originalBundleURLTextFieldFont;
				
        int fontSize;
        Vector2 textSize = Calc.CalcSize(bundleURLTextFieldStyle, currentBundleURL, new Vector2(float.MaxValue, bundleURLTextFieldRect.height), bundleURLTextFieldFontSize, out fontSize);
        bundleURLTextFieldRect.height = textSize.y;
        
        // Reuse this for the asset selection container
        Rect allRects = new Rect(0, 0, bundleURLTextFieldRect.width, bundleURLContainerPercentHeight * (Screen.height - 2 * vMargin));
        bundleURLContainer.Frame = allRects;
        
        // Compute the offset between the container's visible bounds and its frame
        float containerMarginTop = 0, containerMarginLeft = 0;
        if (bundleURLContainer.ElementCount > 0)
        {
          // Once the container's view layout has been computed, its bounds will be non-empty
          bundleURLTextFieldRect.width = bundleURLContainer.Bounds.width;
          allRects = bundleURLContainer.Bounds;
          containerMarginTop = bundleURLContainer.Bounds.y - bundleURLContainer.Frame.y;
          containerMarginLeft = bundleURLContainer.Bounds.x - bundleURLContainer.Frame.x;
        }
        
        // Then, center both the label and the container within the screen
        bundleURLTextFieldRect.x = (Screen.width - allRects.width) / 2;
        float sequenceHeight = allRects.height + AudioBundlesTest.vMargin + bundleURLTextFieldRect.height;
        bundleURLTextFieldRect.y = (Screen.height - sequenceHeight) / 2;
        
        // During layout, ignore any vertical offset between the container's frame and its visible bounds
        bundleURLContainer.Position = new Vector2(bundleURLTextFieldRect.x - containerMarginLeft, bundleURLTextFieldRect.y + AudioBundlesTest.vMargin + bundleURLTextFieldRect.height - containerMarginTop);
      }
      break;
      
    case Page.ChooseAsset:
      {
        // Lay out the URL label and text field
        bundleURLTextFieldRect.height = AudioBundlesTest.bundleURLTextFieldPercentHeight * (Screen.height - 2 * AudioBundlesTest.vMargin);
        bundleURLTextFieldRect.width = AudioBundlesTest.bundleURLContainerPercentWidth * (Screen.width - 2 * AudioBundlesTest.hMargin);
        
        // First determine how much vertical space the label needs to display itself
        bundleURLTextFieldStyle.font = originalBundleURLTextFieldFont;
				
        int fontSize;
        Vector2 textSize = Calc.CalcSize(bundleURLTextFieldStyle, bundleStatus, new Vector2(bundleURLTextFieldRect.width, bundleURLTextFieldRect.height), AudioBundlesTest.bundleURLTextFieldFontSize, out fontSize);
        bundleURLTextFieldRect.height = textSize.y;
        
        Rect allRects = new Rect(0, 0, bundleURLTextFieldRect.width, bundleURLContainerPercentHeight * (Screen.height - 2 * vMargin));
        assetContainer.Frame = allRects;
        
        // Compute the offset between the container's visible bounds and its frame
        float containerMarginTop = 0, containerMarginLeft = 0;
        if (assetContainer.ElementCount > 0)
        {
          // Once the container's view layout has been computed, its bounds will be non-empty
          bundleURLTextFieldRect.width = assetContainer.Bounds.width;
          allRects = assetContainer.Bounds;
          containerMarginTop = assetContainer.Bounds.y - assetContainer.Frame.y;
          containerMarginLeft = assetContainer.Bounds.x - assetContainer.Frame.x;
        }
        
        // Then, center both the label and the container within the screen
        bundleURLTextFieldRect.x = (Screen.width - allRects.width) / 2;
        float sequenceHeight = allRects.height + AudioBundlesTest.vMargin + bundleURLTextFieldRect.height;
        bundleURLTextFieldRect.y = (Screen.height - sequenceHeight) / 2;
        
        // During layout, ignore any vertical offset between the container's frame and its visible bounds
        assetContainer.Position = new Vector2(bundleURLTextFieldRect.x - containerMarginLeft, bundleURLTextFieldRect.y + AudioBundlesTest.vMargin + bundleURLTextFieldRect.height - containerMarginTop);
      }
      break;
      
    case Page.AudioPlayer:
      {
        Rect playerRect = new Rect(0, 0,
                                   AudioBundlesTest.bundleURLContainerPercentWidth * (Screen.width - 2 * AudioBundlesTest.hMargin),
                                   AudioBundlesTest.bundleURLContainerPercentHeight * (Screen.height - 2 * AudioBundlesTest.vMargin));
        playerRect.x = (Screen.width - playerRect.width) / 2;
        playerRect.y = (Screen.height - playerRect.height) / 2;
        
        audioPlayer.Build(playerRect);
        
      }
      break;
    }
    
    nextButton.Frame = new Rect(0, 0, Screen.width - 2 * AudioBundlesTest.hMargin, AudioBundlesTest.nextButtonPercentHeight * (Screen.height - 2 * AudioBundlesTest.vMargin));
    nextButton.Position = new Vector2(Screen.width - AudioBundlesTest.hMargin - nextButton.Bounds.width, Screen.height - AudioBundlesTest.vMargin - nextButton.Bounds.height);
    
    backButton.Frame = new Rect(0, 0, Screen.width - 2 * AudioBundlesTest.hMargin, AudioBundlesTest.nextButtonPercentHeight * (Screen.height - 2 * AudioBundlesTest.vMargin));
    backButton.Position = new Vector2(AudioBundlesTest.hMargin, Screen.height - AudioBundlesTest.vMargin - nextButton.Bounds.height);
  }
  
  // Each element container's delegate
  protected void OnElementClicked(SVGUIElement element)
  {
    if (currentPage == Page.ChooseBundle)
    {
      if (element is ToggleButton)
      {
        ToggleButton button = element as ToggleButton;
        ToggleButton.ToggleStateType type = button.ToggleState;
        if (type == ToggleButton.ToggleStateType.FromOnToOff)
        {
          selectedBundleButton = null;
        }
        else if (type == ToggleButton.ToggleStateType.FromOffToOn)
        {
          if (selectedBundleButton != null)
          {
            selectedBundleButton.Toggle();
          }
          selectedBundleButton = button;
          currentBundleURL = selectedBundleButton.Title;
        }
      }
    }
    
    else if (currentPage == Page.ChooseAsset)
    {
      if (element is ToggleButton)
      {
        ToggleButton button = element as ToggleButton;
        ToggleButton.ToggleStateType type = button.ToggleState;
        if (type == ToggleButton.ToggleStateType.FromOnToOff)
        {
          selectedAssetButton = null;
        }
        else if (type == ToggleButton.ToggleStateType.FromOffToOn)
        {
          if (selectedAssetButton != null)
          {
            selectedAssetButton.Toggle();
          }
          selectedAssetButton = button;
        }
      }
    }
  }
  #endregion
}
