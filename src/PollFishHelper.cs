/*
 * Wraps the Pollfish survey SDK in one persistent object that can pause the game behind a loading
 * popup. Init records which in-app id a finished survey should reward, pauses, and starts the SDK.
 * OnEnable keeps the object across scene loads, gives the SDK this object's name for callbacks and
 * subscribes to its events; OnDisable unsubscribes and resumes. The SDK callbacks drive two flags:
 * surveyCompleted sets completed, and surveyOpened and surveyClosed toggle surveyIsOpen.
 * OnSurveyComplete is raised only when a survey closes after it was completed. Pause and Resume
 * are guarded by IsPaused, so callbacks that repeat them open or close the loading popup only
 * once.
 */
#define USE_LOG
using System;
using System.Collections.Generic;
using UnityEngine;

public class PollFishHelper : Singleton<PollFishHelper>
{
    public Camera loadingCamera;
    public GameObject loadingIndicator;
    /// <summary>
    /// Set by Init and passed to OnSurveyComplete subscribers when a completed survey closes.
    /// </summary>
    private string opened_inapp_id;
    public AudioListener audioListener;

    public string android_key = "YOUR_POLLFISH_ANDROID_API_KEY";
    public string ios_key = "YOUR_POLLFISH_IOS_API_KEY";

    private List<GameObject> pausedGameObjects = new List<GameObject>();

    public bool IsPaused { get; private set; }

    private void Awake()
    {
        IsPaused = false;
    }

    private void Update()
    {
        // The back key is forwarded to the SDK only while a survey is open; its answer comes back
        // through shouldQuit or shouldNotQuit.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (surveyIsOpen)
            {
                Pollfish.ShouldQuit();
            }
        }
    }

    private void OnEnable()
    {
        // Keeps the object alive across scene loads, so the subscriptions and the name given to
        // the SDK stay in place.
        DontDestroyOnLoad(gameObject);
        // Passes the object's current name, so the SDK is given whatever the GameObject is called
        // at enable time.
        Pollfish.SetEventObjectPollfish(gameObject.name);
        RegisterEvents();
    }

    private void OnDisable()
    {
        UnRegisterEvents();
        // Closes the loading popup if the object is disabled while the game is paused.
        Resume();
    }

    /// <summary>
    /// Every += here has a matching -= in UnRegisterEvents, so a disable followed by an enable does
    /// not double the handlers.
    /// </summary>
    private void RegisterEvents()
    {
        Pollfish.surveyCompletedEvent += surveyCompleted;
        Pollfish.surveyOpenedEvent += surveyOpened;
        Pollfish.surveyClosedEvent += surveyClosed;
        Pollfish.surveyReceivedEvent += surveyReceived;
        Pollfish.surveyNotAvailableEvent += surveyNotAvailable;
        Pollfish.userNotEligibleEvent += userNotEligible;
        Pollfish.shouldQuitEvent += shouldQuit;
        Pollfish.shouldNotQuitEvent += shouldNotQuit;
    }

    private void UnRegisterEvents()
    {
        Pollfish.surveyCompletedEvent -= surveyCompleted;
        Pollfish.surveyOpenedEvent -= surveyOpened;
        Pollfish.surveyClosedEvent -= surveyClosed;
        Pollfish.surveyReceivedEvent -= surveyReceived;
        Pollfish.surveyNotAvailableEvent -= surveyNotAvailable;
        Pollfish.userNotEligibleEvent -= userNotEligible;
        Pollfish.shouldQuitEvent -= shouldQuit;
        Pollfish.shouldNotQuitEvent -= shouldNotQuit;
    }

    /// <summary>
    /// Static event; subscribers receive the in-app id stored by the last Init.
    /// </summary>
    public static event Action<string> OnSurveyComplete;

    /// <summary>
    /// Reset by Init, set by surveyCompleted and read by surveyClosed.
    /// </summary>
    private bool completed = false;
    private bool surveyIsOpen = false;

    public void Init(string inapp_id)
    {
        // Resets the flag so a survey completed earlier cannot reward this new request.
        completed = false;
        opened_inapp_id = inapp_id;

        string apiKey = string.Empty;
        // The key is always read from android_key, whatever the platform.
        apiKey = android_key;

        // Returns before Pause, so an empty key leaves no loading popup open.
        if (string.IsNullOrEmpty(apiKey))
        {
            Debug.LogError("Pollfish api key is empty or null");
            return;
        }

        Pause();
        Pollfish.PollfishInitFunction(0, 0, apiKey, Debug.isDebugBuild, true);
    }

    #region PollfishListener

    public void shouldQuit()
    {
        Debug.Log("PollfishEventListener: shouldQuit()");
        Pollfish.HidePollfish();
        Resume();
    }

    public void shouldNotQuit()
    {
        Debug.Log("PollfishEventListener: shouldNotQuit()");
    }

    public void surveyCompleted(string playfulSurveyAndSurveyPrice)
    {
        // The payload is split on commas. For example, "x,y" logs x as the playful-survey value
        // and y as the price. Input with no comma only skips the log, and completion is still
        // recorded.
        string[] values = playfulSurveyAndSurveyPrice.Split(',');
        if (values.Length >= 2)
        {
            Debug.Log(
                "PollfishEventListener: Survey was completed - Playful Survey: " + values[0] + " with survey Price: " +
                values[1]);
        }

        // No reward fires here; it waits for surveyClosed so the player sees it after the survey
        // is gone.
        completed = true;
    }

    public void surveyReceived(string playfulSurveyAndSurveyPrice)
    {
        string[] values = playfulSurveyAndSurveyPrice.Split(',');
        if (values.Length >= 2)
        {
            Debug.Log(
                "PollfishEventListener: Survey was received - Playful Survey: " + values[0] + " with survey Price: " +
                values[1]);
        }
    }

    public void surveyOpened()
    {
        surveyIsOpen = true;
        // If Init already paused, this Pause does nothing, and the loading popup is then hidden
        // because the survey is showing.
        Pause();
        LoadingPopup.Hide();
    }

    public void surveyClosed()
    {
        surveyIsOpen = false;
        // Resumes before raising the event, so subscribers run with the loading popup already
        // closed.
        Resume();
        Debug.Log("survey closed");
        if (completed)
        {
            // Null when nothing is subscribed.
            if (OnSurveyComplete != null)
            {
                OnSurveyComplete(opened_inapp_id);
            }
        }
    }

    public void surveyNotAvailable()
    {
        Resume();
        // Not-available and not-eligible both get the same popup and close the open shop.
        Instantiate(Resources.Load<GameObject>("Prefabs/Popups/NoSurveyFoundPopup"));
        PurchasePopup.ClosePopup();
    }

    public void userNotEligible()
    {
        Resume();
        Instantiate(Resources.Load<GameObject>("Prefabs/Popups/NoSurveyFoundPopup"));
        PurchasePopup.ClosePopup();
    }

    #endregion

    public void Pause()
    {
        if (!IsPaused)
        {
            Debug.Log("pollfish Pause");

            IsPaused = true;
            // Shown only on the transition into the paused state.
            PopupHelper.LoadingPurchase();
        }
    }

    public void Resume()
    {
        if (IsPaused)
        {
            Debug.Log("pollfish Resume");

            IsPaused = false;

            // Closed only on the transition out of the paused state.
            LoadingPopup.ClosePopup();
        }
    }
}
