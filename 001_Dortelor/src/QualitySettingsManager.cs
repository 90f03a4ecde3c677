/*
 * Picks a quality profile for the running device at startup and pushes its values into the
 * engine's quality, screen, shadow, frame-rate and post-process settings. On Awake it logs the
 * graphics hardware, records the native screen resolution, then walks the configured rule set to
 * find the first matching rule and applies that rule's default profile. Applying a profile merges
 * its parent chain into a shared dictionary of current setting values, sets the base quality
 * level, then routes every stored value through ApplyQualitySetting to the typed setters. The
 * resolution setter depends on the resolution captured in Awake, and the frame-rate and vSync
 * setters share the remembered vSync choice.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using UnityEngine;



namespace Dortelor
{

    
    
    
    /// <summary>
    /// The object survives scene loads. When no rule matches, the profile count is 0, profile
    /// lookups return null and applying by index does nothing.
    /// </summary>
    public class QualitySettingsManager : Singleton<QualitySettingsManager>
    {
        /// <summary>
        /// Merged setting values keyed by setting type, kept as the raw profile strings. Entries
        /// are only added or overwritten, never removed, so a value set by an earlier applied
        /// profile stays and is applied again when a later profile leaves that setting unset.
        /// </summary>
        private Dictionary<QualitySettingsProfile.SettingType, string> m_currentQualitySettings = new Dictionary<QualitySettingsProfile.SettingType, string>();

        protected QualitySettingsMatchRule MatchedRule;
        /// <summary>
        /// Holds the index last requested through ApplyQualityProfileByIndex, or the matched rule's
        /// default index as set in Awake.
        /// </summary>
        protected int CurrentQualityLevelIndex;
        /// <summary>
        /// Captured once in Awake, before any resolution change. This lets -1 restore the native
        /// size, and it makes targets scale from the native size rather than from an already
        /// lowered one.
        /// </summary>
        protected Resolution OriginalScreenResolution;
        // The vSync last asked for, kept while a target frame rate of 0 or -1 holds the count at 0.
        private bool? m_vsyncEnabled;
        

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            // Turns off stack traces for every plain Log message app-wide, which keeps the many
            // Quality Settings log lines short. Warnings and errors keep their traces.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Debug.LogFormat("========== GRAPHICS HARDWARE ===========:" +
                            "\nplatform: {0}" +
                            "\ngraphicsDeviceName: {1}" +
                            "\ngraphicsDeviceVendor: {2}" +
                            "\ngraphicsDeviceVersion: {3}" +
                            "\ngraphicsDeviceType: {4}" +
                            "\ngraphicsDeviceID: {5}" +
                            "\ngraphicsDeviceVendorID: {6}" +
                            "\ngraphicsMultiThreaded: {7}" +
                            "\ngraphicsShaderLevel: {8}" +
                            "\ngraphicsMemorySize: {9}",
                Application.platform,
                SystemInfo.graphicsDeviceName,
                SystemInfo.graphicsDeviceVendor,
                SystemInfo.graphicsDeviceVersion,
                SystemInfo.graphicsDeviceType,
                SystemInfo.graphicsDeviceID,
                SystemInfo.graphicsDeviceVendorID,
                SystemInfo.graphicsMultiThreaded,
                SystemInfo.graphicsShaderLevel,
                SystemInfo.graphicsMemorySize);

            OriginalScreenResolution = Screen.currentResolution;

            // Without a match no profile is applied, and the engine settings stay as the project
            // left them.
            MatchedRule = FindMatchingQualitySettings();

            if (MatchedRule != null)
            {
                CurrentQualityLevelIndex = MatchedRule.DefaultProfileIndex;
                ApplyQualityProfileByIndex(CurrentQualityLevelIndex);
            }
        }

        
        
        protected QualitySettingsMatchRule FindMatchingQualitySettings()
        {
            CommonConfig config = ConfigSystem.GetConfig<CommonConfig>();
            // DefaultRules is the fallback. iOS and Android use their own set only when one is
            // assigned, and every other platform uses DefaultRules.
            QualitySettingsMatchRuleSet ruleSet = config.DefaultRules;

            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    if (config.IOSRules != null)
                    {
                        ruleSet = config.IOSRules;
                    }
                    break;
                case RuntimePlatform.Android:
                    if (config.AndroidRules != null)
                    {
                        ruleSet = config.AndroidRules;
                    }
                    break;
            }
            
            if (ruleSet == null)
            {
                return null;
            }
            
            // Rules are tried in list order and the first match wins. A rule with no conditions
            // matches any device, so it only works as a catch-all when placed last.
            foreach (QualitySettingsMatchRule rule in ruleSet.RulesInOrder)
            {
                bool isMatch = rule.IsMatchForCurrentPlatform();
                if (isMatch)
                {
                    Debug.LogFormat("Quality Settings: Found Rule Match: {0}", rule.Name);
                    return rule;
                }
            }

            // Reached when the set is empty or no rule matches.
            return null;
        }


        

        public int GetNumQualityProfiles()
        {
            if (MatchedRule == null)
            {
                return 0;
            }

            return MatchedRule.QualityProfiles.Count;
        }
        
        /// <summary>
        /// Returns null for no matched rule or for an index outside 0..Count-1, instead of
        /// throwing.
        /// </summary>
        public QualitySettingsProfile GetQualityProfileByIndex(int qualityProfileIndex)
        {
            if (MatchedRule == null)
            {
                return null;
            }

            if (qualityProfileIndex < 0 || qualityProfileIndex >= MatchedRule.QualityProfiles.Count)
            {
                return null;
            }
            
            return MatchedRule.QualityProfiles[qualityProfileIndex];
        }

        public void ApplyQualityProfileByIndex(int qualityProfileIndex)
        {
            if (MatchedRule == null)
            {
                return;
            }

            if (qualityProfileIndex < 0 || qualityProfileIndex >= MatchedRule.QualityProfiles.Count)
            {
                return;
            }

            // The index is stored before the profile is read. If that list slot is null, the index
            // still changes while ApplyQualityProfile returns without touching any setting.
            CurrentQualityLevelIndex = qualityProfileIndex;
            QualitySettingsProfile profile = MatchedRule.QualityProfiles[CurrentQualityLevelIndex];
            
            ApplyQualityProfile(profile);
        }
        
        public void ApplyQualityProfile(QualitySettingsProfile profile)
        {
            // A null profile returns before anything changes, including the merged dictionary.
            if (profile == null)
            {
                return;
            }

            QualitySettingsProfile currentProfile = profile;
            Debug.LogFormat("Quality Settings: Applying profile: {0}", profile.name);
            // Iterate through all profiles in the hierarchy and apply their quality settings.
            Stack<QualitySettingsProfile> profileStack = new Stack<QualitySettingsProfile>();
            // Walks from the requested profile up through its ParentProfile links, pushing each
            // one, so the root ends on top of the stack.
            profileStack.Push(currentProfile);
            
            while (currentProfile.ParentProfile != null)
            {
                // Stops at the first ancestor already in the chain. For A with parent B whose
                // parent is A, the stack holds A then B, so B is applied and then A, instead of
                // looping forever.
                if (profileStack.Contains(currentProfile.ParentProfile))
                {
                    Debug.LogWarningFormat("Quality Settings: circular reference: {0} references {1}", 
                        currentProfile.name,
                        currentProfile.ParentProfile.name);
                    break;
                }
                
                currentProfile = currentProfile.ParentProfile;
                profileStack.Push(currentProfile);
            }

            // Pops the root first and the requested profile last, so a child's value overwrites
            // its ancestors'. For example, a parent with ShadowsEnabled=true and a child with
            // ShadowsEnabled=false leaves false.
            do
            {
                currentProfile = profileStack.Pop();

                foreach (QualitySettingsProfile.QualitySetting qualitySetting in currentProfile.QualitySettings)
                {
                    m_currentQualitySettings[qualitySetting.Setting] = qualitySetting.Value;
                }
            } while (profileStack.Count > 0);
            
            // Set the built-in quality settings.
            Debug.LogFormat("Quality Settings: Setting base quality tier {0}:{1}", 
                profile.BaseQualityTier,
                ((int)profile.BaseQualityTier));
            // Only the requested profile's tier is used, not its parents'. The level is set before
            // the individual settings because switching level resets engine values such as shadows
            // and vSync count, which the loop below then overrides.
            QualitySettings.SetQualityLevel((int)profile.BaseQualityTier);
            
            // Apply all settings.
            foreach (KeyValuePair<QualitySettingsProfile.SettingType, string> setting in m_currentQualitySettings)
            {
                // Every merged entry is applied, including entries left from earlier profiles.
                // Dictionary order is not defined, but frame rate and vSync still end consistent
                // because each frame-rate change recomputes vSync from the remembered choice.
                ApplyQualitySetting(setting.Key, setting.Value);
            }
        }
        
        public void ApplyQualitySetting(QualitySettingsProfile.SettingType setting, string value)
        {
            Debug.LogFormat("Quality Settings: Applying setting '{0}' to '{1}'", setting.ToString(), value);
            // Values are parsed with Convert. Integers need plain number text with an optional
            // sign, so "-1" works, and booleans accept "true" or "false" in any case. Other text
            // throws FormatException, which escapes ApplyQualityProfile and skips the remaining
            // settings.
            switch (setting)
            {
                case QualitySettingsProfile.SettingType.ScreenResolution:
                    SetScreenResolution(System.Convert.ToInt32(value));
                    break;
                case QualitySettingsProfile.SettingType.ShadowsEnabled:
                    SetShadowsEnabled(System.Convert.ToBoolean(value));
                    break;
                case QualitySettingsProfile.SettingType.ShadowResolution:
                    SetShadowResolution(System.Convert.ToInt32(value));
                    break;
                case QualitySettingsProfile.SettingType.ShadowNumCascades:
                    SetShadowNumCascades(System.Convert.ToInt32(value));
                    break;
                case QualitySettingsProfile.SettingType.PostBloomEnabled:
                    SetPostBloomEnabled(System.Convert.ToBoolean(value));
                    break;
                case QualitySettingsProfile.SettingType.PostColorGradingEnabled:
                    SetPostColorGradingEnabled(System.Convert.ToBoolean(value));
                    break;
                case QualitySettingsProfile.SettingType.TargetFramerate:
                    SetTargetFramerate(System.Convert.ToInt32(value));
                    break;
                case QualitySettingsProfile.SettingType.VsyncEnabled:
                    SetVsyncEnabled(System.Convert.ToBoolean(value));
                    break;
                default:
                    Debug.LogWarning("Unknown setting: " + setting.ToString());
                    break;
            }
        }


     
       
        // EXPLICIT QUALITY SETTINGS ROUTINES
        
        // RESOLUTION
        public void SetScreenResolution(int resolution)
        {
            // -1 means native: it restores the resolution recorded in Awake, in full screen.
            if (resolution == -1)
            {
                Debug.LogFormat("Quality Settings: Setting resolution to native {0}x{1}",
                    OriginalScreenResolution.width, OriginalScreenResolution.height);
                Screen.SetResolution(OriginalScreenResolution.width,
                    OriginalScreenResolution.height,
                    true);
                return;
            }
            
            // The target applies to the short side: width in portrait (either way up), height otherwise. The other
            // side is scaled to keep the aspect ratio. This only ever lowers the resolution; a
            // target at or above the native side does nothing.
            if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            {
                if (OriginalScreenResolution.width > resolution)
                {
                    int newWidth = resolution;
                    // Integer math truncates. For example, a native 1080x2340 screen with a target
                    // of 720 becomes 720x1560.
                    int newHeight = resolution * OriginalScreenResolution.height / OriginalScreenResolution.width;
                
                    Debug.LogFormat("Quality Settings: Changing portrait resolution from {0}x{1} to {2}x{3}",
                        Screen.currentResolution.width, Screen.currentResolution.height,
                        newWidth, newHeight);
                    Screen.SetResolution(newWidth, newHeight, true);
                }
            }
            else
            {
                if (OriginalScreenResolution.height > resolution)
                {
                    // For example, a native 2340x1080 screen with a target of 720 becomes
                    // 1560x720.
                    int newWidth = resolution * OriginalScreenResolution.width / OriginalScreenResolution.height;
                    int newHeight = resolution;
                    Debug.LogFormat("Quality Settings: Changing landscape resolution from {0}x{1} to {2}x{3}",
                        Screen.currentResolution.width, Screen.currentResolution.height,
                        newWidth, newHeight);
                    Screen.SetResolution(newWidth, newHeight, true);
                }
            }
        }
        
        // SHADOWS / LIGHTING
        public void SetShadowsEnabled(bool shadowsEnabled)
        {
            // True enables both hard and soft shadows, and false disables shadows entirely.
            QualitySettings.shadows = shadowsEnabled ? ShadowQuality.All : ShadowQuality.Disable;
        }
        
		public void SetShadowResolution(int shadowResolution)
		{
			// The number is the ShadowResolution enum value itself, for example 0 is Low and 2 is
			// High.
			QualitySettings.shadowResolution = (ShadowResolution)shadowResolution;
		}
		
		public void SetShadowNumCascades(int numCascades)
		{
			QualitySettings.shadowCascades = numCascades;
		}


        public void SetPostBloomEnabled(bool enabled)
        {
            // Only post-process components that are active when this is called are changed.
            // Components loaded or enabled later keep their own value until a profile is applied
            // again.
            foreach (DortelorPostProcess postProcess in FindObjectsOfType<DortelorPostProcess>())
            {
                postProcess.UseBloom = enabled;
            }
        }
        public void SetPostColorGradingEnabled(bool enabled)
        {
            foreach (DortelorPostProcess postProcess in FindObjectsOfType<DortelorPostProcess>())
            {
                postProcess.useColorGrading = enabled;
            }
        }


        /// <summary>
        /// The vSync count is derived from the target frame rate, so it is recomputed here, with vSync
        /// on or off as last asked (it may be asked before the frame rate is set), else as it
        /// currently is.
        /// </summary>
        public void SetTargetFramerate(int targetFramerate)
        {
            // NOTE: see https://forum.unity.com/threads/a-guide-to-precise-framerate-control-increasing-smoothness-and-performance-jitter-free-gameplay.1008268/ 
            Application.targetFrameRate = targetFramerate;
            
            // force re-evaluation of refresh rate / vsync calculation
            SetVsyncEnabled(m_vsyncEnabled ?? QualitySettings.vSyncCount != 0);
        }

        public void SetVsyncEnabled(bool vsyncEnabled)
        {
            m_vsyncEnabled = vsyncEnabled;
            // A target frame rate of 0 or less leaves no factor to compute, so the count drops to
            // 0 while the requested flag is still stored above.
            if (vsyncEnabled && Application.targetFrameRate > 0)
            {
                // vSyncCount is the number of screen refreshes per rendered frame. At 60 Hz, a
                // target of 30 gives a factor of 2.0 and a count of 2. A target of 45 gives 1.33,
                // which logs the warning below and rounds to 1, so frames come at 60 per second.
                float refreshRateFactor = Screen.currentResolution.refreshRate / (float)Application.targetFrameRate;
                // Repeat yields the fractional part. Fractions within 0.1 of a whole number count
                // as a close factor.
                float refreshRateFactorRemainder = Mathf.Repeat(refreshRateFactor, 1f);
                
                // if there's a crazy remainder (i.e. this is not a close factor), log a warning
                if (refreshRateFactorRemainder > 0.1f && refreshRateFactorRemainder < 0.9f)
                {
                    Debug.LogWarning($"Target FPS of {Application.targetFrameRate} is not a close factor of " + 
                                        $"refresh rate {Screen.currentResolution.refreshRate}Hz. " + 
                                        $"Consider disabling vsync or using a different target fps.");
                }
                
                QualitySettings.vSyncCount = Mathf.RoundToInt(refreshRateFactor);
            }
            else
            {
                QualitySettings.vSyncCount = 0;
            }
        
            Debug.Log($"Quality Settings: Set vSyncCount to {QualitySettings.vSyncCount} " + 
                        $"(refresh rate is {Screen.currentResolution.refreshRate}Hz and " +
                        $"target fps is {Application.targetFrameRate}");
        }


        // HELPER FUNCTIONS
        public string GetSettingValue(QualitySettingsProfile.SettingType setting)
        {
            // Returns the merged value from the profiles applied so far, or an empty string for a
            // setting no applied profile has set.
            if (m_currentQualitySettings.TryGetValue(setting, out string retVal))
            {
                return retVal;
            }

            return "";
        }

    }
}
