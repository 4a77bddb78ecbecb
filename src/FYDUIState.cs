/*
 * Keeps the controller UI settings in a singleton that is created on first access. Most settings
 * are properties that read and write PlayerPrefs directly under the key constants and return a
 * default when nothing is stored. speedIndex works differently: it is loaded once into a field
 * when the instance is created and written back only by Save. The plain bool fields such as
 * noHeadMode are held only in memory by this class.
 */
using UnityEngine;
public class FYDUIState {
    /// <summary>
    /// These strings are the PlayerPrefs names. Renaming one makes earlier stored values
    /// unreachable, and reads fall back to their defaults.
    /// </summary>
    public static string PREF_SPEED_INDEX = "jl_pref_speed_index";

    public static string PREF_RIGHT_HAND_MODE = "jl_pref_right_hand_mode";
    public static string PREF_ELE_SEEKBAR_VALUE = "jl_pref_ele_seekbar_value";
    public static string PREF_AIL_SEEKBAR_VALUE = "jl_pref_ail_seekbar_value";
    public static string PREF_RUDD_SEEKBAR_VALUE = "jl_pref_rudd_seekbar_value";
    public static string PREF_AUTO_SAVE_PARAMETERS = "jl_pref_auto_save_paramters";
    public static string PREF_STATIC_HEIGHT_MODE = "jl_pref_static_height_mode";
    public static string PREF_LANGUAGE_IS_CN = "jl_pref_language_is_CN";
    public static string PREF_LANGUAGE_IS_PLK = "jl_pref_language_is_plk";

    static FYDUIState instance;

    public bool noHeadMode;
    public bool enableGyroscope;
    public bool gravityMode;

    public bool oneKeyReturn;
    public int speedIndex;

    public bool vrMode;

    public static FYDUIState Instance {
        get {
            // The first access creates the instance and loads speedIndex; every later access
            // returns that same object.
            if (instance == null) {
                instance = new FYDUIState ();
                instance.init ();
            }
            return instance;
        }
    }

    public bool staticHeightMode {
        get {
            // Only a stored 1 reads as true; with no stored value the default 0 means off.
            return PlayerPrefs.GetInt (PREF_STATIC_HEIGHT_MODE, 0) == 1 ? true : false;
        }

        set {
            PlayerPrefs.SetInt (PREF_STATIC_HEIGHT_MODE, value ? 1 : 0);
        }
    }

    public bool rightHandMode {
        get {
            return PlayerPrefs.GetInt (PREF_RIGHT_HAND_MODE, 0) == 1 ? true : false;
        }

        set {
            PlayerPrefs.SetInt (PREF_RIGHT_HAND_MODE, value ? 1 : 0);
        }

    }

    public bool iszh_cn {
        get {
            // Unlike the other flags, this one and isPLK default to 1, so both read as true on a
            // fresh install.
            return PlayerPrefs.GetInt (PREF_LANGUAGE_IS_CN, 1) == 1 ? true : false;
        }

        set {
            PlayerPrefs.SetInt (PREF_LANGUAGE_IS_CN, value ? 1 : 0);
        }
    }

    public bool isPLK {
        get {
            return PlayerPrefs.GetInt (PREF_LANGUAGE_IS_PLK, 1) == 1 ? true : false;
        }

        set {
            PlayerPrefs.SetInt (PREF_LANGUAGE_IS_PLK, value ? 1 : 0);
        }
    }

    public bool autoSaveParamters {
        get {
            return PlayerPrefs.GetInt (PREF_AUTO_SAVE_PARAMETERS, 0) == 1 ? true : false;
        }

        set {
            PlayerPrefs.SetInt (PREF_AUTO_SAVE_PARAMETERS, value ? 1 : 0);
        }

    }

    /// <summary>
    /// Seekbar values are stored as given, with no range check, and default to 0.
    /// </summary>
    public int ELESeekbarValue {
        get {
            return PlayerPrefs.GetInt (PREF_ELE_SEEKBAR_VALUE, 0);
        }
        set {
            PlayerPrefs.SetInt (PREF_ELE_SEEKBAR_VALUE, value);
        }
    }

    public int AILSeekbarValue {
        get {
            return PlayerPrefs.GetInt (PREF_AIL_SEEKBAR_VALUE, 0);
        }
        set {
            PlayerPrefs.SetInt (PREF_AIL_SEEKBAR_VALUE, value);
        }
    }

    public int RUDDSeekbarValue {
        get {
            return PlayerPrefs.GetInt (PREF_RUDD_SEEKBAR_VALUE, 0);
        }
        set {
            PlayerPrefs.SetInt (PREF_RUDD_SEEKBAR_VALUE, value);
        }
    }

    void init () {
        // Falls back to index 2 when no speed has been saved.
        speedIndex = PlayerPrefs.GetInt (PREF_SPEED_INDEX, 2);
    }

    /// <summary>
    /// Writes only speedIndex and does not call PlayerPrefs.Save, so the value reaches disk when
    /// Unity next flushes its preferences.
    /// </summary>
    public void Save () {
        PlayerPrefs.SetInt (PREF_SPEED_INDEX, speedIndex);
    }


}
