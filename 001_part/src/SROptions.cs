/*
 * Exposes one shared object whose public methods are debug actions, grouped by Category, that
 * either forward to the game's manager singletons or set Unity camera, render, quality and audio
 * settings directly. Each action takes no arguments, returns nothing and writes a log line
 * alongside its effect. The actions dereference GetInstance() or Instance without a null check, so
 * the matching manager must exist whenever an action runs. Nested attribute classes carry value
 * range, step, sort order and display name metadata for properties and methods. OnPropertyChanged
 * raises PropertyChanged for listeners.
 */
using System;
using PaperPlaneTools;
using System.ComponentModel;
using UnityEngine;


// This is the singleton SROptions instance.
public class SROptions
{

    /// <summary>
    /// The static readonly initializer builds the instance once, when the class is first used, so
    /// Current returns the same object on every call.
    /// </summary>
    private static readonly SROptions _current = new SROptions();
    public static SROptions Current
    {
        get { return _current; }
    }

    #region Actions

    [Category("Utilities")]
    public void GodModeOn()
    {
        Debug.Log("God Mode On");
        SceneManagement.GetInstance().SROptionsTurnOnGodMode();
    }

    [Category("Utilities")]
    public void CollisionDetectionOff()
    {
        Debug.Log("Collision Detection Off");
        SceneManagement.GetInstance().SROptionsCollisionDetectionOff();
    }

    [Category("Utilities")]
    public void CollisionDetectionOn()
    {
        Debug.Log("Collision Detection On");
        SceneManagement.GetInstance().SROptionsCollisionDetectionOn();
    }

    [Category("Optimization")]
    public void SkyboxTurnOn()
    {
        Debug.Log("Skybox Turned On");
        // Skybox clear flags make the main camera draw the skybox behind the scene, and
        // SkyboxTurnOff replaces it with a solid colour clear.
        SceneManagement.GetInstance().GetMainCamera().clearFlags = CameraClearFlags.Skybox;
    }

    [Category("Optimization")]
    public void SkyboxTurnOff()
    {
        Debug.Log("Skybox Turned Off");
        SceneManagement.GetInstance().GetMainCamera().clearFlags = CameraClearFlags.SolidColor;
    }

    [Category("Game Control")]
    public void UnlockAllLevels()
    {
        Debug.Log("Unlocked All Levels");
        GameManagement.GetInstance().savedData.UnlockAllLevels();
    }

    [Category("Game Control")]
    public void PurchaseGalaxy()
    {
        Debug.Log("Purchase Galaxy");
        // The flag is set before Save is called, so whatever Save stores already includes the new
        // value.
        GameManagement.GetInstance().savedData.allPlanetsUnlocked = true;
        GameManagement.GetInstance().savedData.Save();
    }

    [Category("Game Control")]
    public void LockAllLevels()
    {
        Debug.Log("Locked All Levels");
        GameManagement.GetInstance().savedData.LockAllLevels();
    }

    [Category("Game Control")]
    public void UnlockAllItems()
    {
        Debug.Log("Unlocked All Items");
        GameManagement.GetInstance().savedData.UnlockAllItems();
    }

    [Category("Game Control")]
    public void LockAllItems()
    {
        Debug.Log("Locked All Items");
        GameManagement.GetInstance().savedData.LockAllItems();
    }

    [Category("Game Control")]
    public void ResetRateBox()
    {
        Debug.Log("Reset Rate Box");
        RateBox.Instance.ClearStatistics();
    }

    [Category("Game Control")]
    public void ResetAllSavedData()
    {
        Debug.Log("Reset All Saved Data");
        // A full reset also clears the RateBox statistics, which is the same step that
        // ResetRateBox performs on its own.
        GameManagement.GetInstance().ClearSavedData();
        RateBox.Instance.ClearStatistics();
    }

    [Category("Game Control")]
    public void InstantWinLevel()
    {
        Debug.Log("Instant Win Level");
        // Ends the level through the same OnGameOver entry point that normal play uses, and only
        // the first argument differs from InstantLoseLevel.
        GamePlayManagement.GetInstance().OnGameOver(1, true);
    }

    [Category("Game Control")]
    public void InstantLoseLevel()
    {
        Debug.Log("Instant Lose Level");
        GamePlayManagement.GetInstance().OnGameOver(2, true);
    }

    [Category("Optimization")]
    public void TurnOnFog()
    {
        Debug.Log("Turned On Fog");
        RenderSettings.fog = true;
    }

    [Category("Optimization")]
    public void TurnOffFog()
    {
        Debug.Log("Turned Off Fog");
        RenderSettings.fog = false;
    }

    [Category("Optimization")]
    public void QualityIncrease()
    {
        // The log reads the level after the change, so it shows the new index, and at the highest
        // level the index stays the same.
        QualitySettings.IncreaseLevel();
        Debug.Log("Setting quality to " + QualitySettings.GetQualityLevel());
    }

    [Category("Optimization")]
    public void QualityDecrease()
    {
        QualitySettings.DecreaseLevel();
        Debug.Log("Setting quality to " + QualitySettings.GetQualityLevel());
    }

    [Category("Optimization")]
    public void SwitchToMobileShaders()
    {
        // This is a static call, so unlike the other scene actions it does not go through
        // GetInstance().
        SceneManagement.InitializeShadersToMobileOnes();
        Debug.Log("Changing to mobile shaders");
    }

    [Category("Game Control")]
    public void SetupForRecording()
    {
        // Hides that object, then fades three playlists to volume 0 with a fade time of 0, so they
        // go silent at once.
        GameManagement.GetInstance().textNotForDistribution.SetActive(false);
        DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume("PlaylistController - Ambience", 0.0f, 0f);
        DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume("PlaylistController - Level Music", 0.0f, 0f);
        DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume("PlaylistController - Game Music", 0.0f, 0f);
    }

    #endregion

    #region Attributes

    /// <summary>
    /// Limited to properties, and it stores Min and Max exactly as given, with no check that min is
    /// not above max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute
    {
        #region Fields

        public readonly double Max;
        public readonly double Min;

        #endregion

        #region Constructors

        public NumberRangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }

        #endregion
    }

    /// <summary>
    /// Limited to properties, and it holds one step size stored as a double.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute
    {
        #region Fields

        public readonly double Increment;

        #endregion

        #region Constructors

        public IncrementAttribute(double increment)
        {
            Increment = increment;
        }

        #endregion
    }

    /// <summary>
    /// Sorts the order of how options are displayed
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class SortAttribute : Attribute
    {
        #region Fields

        public readonly int SortPriority;

        #endregion

        #region Constructors

        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }

        #endregion
    }

    /// <summary>
    /// Displays a custom name instead of the variable name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class DisplayNameAttribute : Attribute
    {
        #region Fields

        public readonly string Name;

        #endregion

        #region Constructors

        public DisplayNameAttribute(string name)
        {
            Name = name;
        }

        #endregion
    }

    #endregion

    #region PropertyChanged

    public event SROptionsPropertyChanged PropertyChanged;

    /// <summary>
    /// Copying the event to a local first means the handler list cannot become null between the
    /// check and the call, and nothing happens when no handler is subscribed.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        var changed = PropertyChanged;
        if (changed != null)
        {
            changed(this, propertyName);
        }
    }
    #endregion
}
