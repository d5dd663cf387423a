/*
 * Holds the fixed list of steering schemes and the index of the active one. It stores the index in
 * lastFrame and reads and writes the choice, plus a camera-tilt flag, in the current profile's
 * Controls dictionary. Each sample reads the active scheme's axes into curControlValues.
 * SaveSettings copies the choices from the mobile controls state into the profile, reloads them
 * when anything changed, and saves the profile.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml.Serialization;
using RaceControls;
using Appearance;
using Cameras;
using Game;
using h;
using ProtoBuf;
using UnityEngine;

namespace RaceControls
{
    public class ControlSchemeSelector : RaceControlBase
    {
        private bool cameraTilt;
        
        /// <summary>
        /// The list must exist before LoadSettings, which looks up the saved scheme by index in it.
        /// </summary>
        public ControlSchemeSelector()
        {
            lastFrame = 0;
            CreateDefaultControls();
            LoadSettings();
        }
        
        public ControlScheme GetCurrentScheme()
        {
            return controls[lastFrame];
        }
        
        public int GetCurrentIndex()
        {
            return lastFrame;
        }
        
        public List<ControlScheme> GetControls()
        {
            return controls;
        }
        
        public bool GetCameraTilt()
        {
            return cameraTilt;
        }
        
        /// <summary>
        /// The order fixes the indices used by lastFrame: 0 TiltAuto, 1 TiltMan, 2 Digital, 3
        /// PadAuto, 4 PadMan.
        /// </summary>
        public void CreateDefaultControls()
        {
            controls = new List<ControlScheme>();
            controls.Add(new TiltSteeringControl("TiltAuto", true));
            controls.Add(new TiltSteeringControl("TiltMan", false));
            controls.Add(new DigitalSteeringControl("Digital"));
            controls.Add(new PadSteeringControl("PadAuto", true));
            controls.Add(new PadSteeringControl("PadMan", false));
        }
        
        public void LoadSettings()
        {
            XmlDictionary<string> settings = State.FetchOrCreate<ProfileManager>().CurrentProfile.Controls;
            string value;
            cameraTilt = false;
            // bool.Parse throws on stored text other than "True" or "False", ignoring case.
            if (settings.TryGetValue("CameraTilt", out value))
            {
                cameraTilt = bool.Parse(value);
            }
            // When the key is missing, value is null, no name matches, and the previous index is
            // kept.
            settings.TryGetValue("CurrentScheme", out value);
            for (int i = 0; i < controls.Count; i++)
            {
                ControlScheme scheme = controls[i];
                // LoadSettings() runs on every scheme, not just the matching one.
                scheme.LoadSettings();
                if (scheme.ControlKey == value)
                {
                    lastFrame = i;
                }
            }
        }
        
        protected override void SampleControls()
        {
            readControlValues();
        }
        
        /// <summary>
        /// Returns true when the stored tilt or scheme name differs from the controls state, when
        /// either key is missing, or when any scheme reports a change.
        /// </summary>
        public bool SaveSettings()
        {
            StateGameMobileRaceControls controlsState = State.FetchOrCreate<StateGameMobileRaceControls>();
            XmlDictionary<string> settings = State.FetchOrCreate<ProfileManager>().CurrentProfile.Controls;
            bool changed = false;
            string value;
            if (settings.TryGetValue("CameraTilt", out value))
            {
                changed |= !value.Equals(controlsState.CamTilt.ToString());
            }
            else
            {
                changed = true;
            }
            // Both keys are written on every call, whether or not they changed.
            settings["CameraTilt"] = controlsState.CamTilt.ToString();
            string schemeName;
            if (settings.TryGetValue("CurrentScheme", out schemeName))
            {
                changed |= !schemeName.Equals(controlsState.CurrentSwipeUnit.schemeName);
            }
            else
            {
                changed = true;
            }
            settings["CurrentScheme"] = controlsState.CurrentSwipeUnit.schemeName;
            foreach (StateGameMobileRaceControls.SwipeUnit unit in controlsState.SwipeUnits)
            {
                ControlScheme scheme = unit.scheme;
                // Each scheme's own SaveSettings() result can mark the settings as changed even when
                // tilt and scheme name are the same.
                changed |= scheme.SaveSettings();
            }
            if (changed)
            {
                // Reloading makes lastFrame point at the newly saved scheme.
                LoadSettings();
            }
            // The profile is saved even when nothing changed.
            State.FetchOrCreate<ProfileManager>().save();
            return changed;
        }
        
        protected void readControlValues()
        {
            GetCurrentScheme().Update();
            // Axis values are stored as ints in thousandths, so 0.25 becomes 250. QUICKCP is not
            // written here.
            curControlValues[(int)Controls.THROTTLE] = (int)(GetCurrentScheme().GetThrottle() * 1000f);
            curControlValues[(int)Controls.STEERING_ANALOG] = (int)(GetCurrentScheme().GetAnalogSteering() * 1000f);
            curControlValues[(int)Controls.JUMP] = (int)(GetCurrentScheme().getJump() * 1000f);
            curControlValues[(int)Controls.STEERING_DIGITAL] = (int)(GetCurrentScheme().GetDigitalSteering() * 1000f);
        }
    }
}
