/*
 * Registers the mod with Everest and exposes its settings, session and save data as typed static
 * properties that cast the base class's stored objects on the single instance. The constructor
 * records that instance and turns on verbose logging, while Load and Unload hook nothing up.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.GravityHelper.Components;
using Monocle;
using System;

namespace Celeste.Mod.CrossoverShareware
{
    public class CrossoverSharewareModule : EverestModule
    {
        /// <summary>
        /// Set in the constructor, so the static Settings, Session and SaveData properties below
        /// only work once Everest has created the module.
        /// </summary>
        public static CrossoverSharewareModule Instance { get; private set; }

        public override Type SettingsType => typeof(CrossoverSharewareModuleSettings);
        /// <summary>
        /// The cast matches SettingsType above, and the same pairing holds for Session and
        /// SaveData.
        /// </summary>
        public static CrossoverSharewareModuleSettings Settings => (CrossoverSharewareModuleSettings)Instance._Settings;

        public override Type SessionType => typeof(CrossoverSharewareModuleSession);
        public static CrossoverSharewareModuleSession Session => (CrossoverSharewareModuleSession)Instance._Session;

        public override Type SaveDataType => typeof(CrossoverSharewareModuleSaveData);
        public static CrossoverSharewareModuleSaveData SaveData => (CrossoverSharewareModuleSaveData)Instance._SaveData;

        public CrossoverSharewareModule()
        {
            Instance = this;
            // Verbose logging applies only to messages logged under this module's class name as
            // their tag.
            Logger.SetLogLevel(nameof(CrossoverSharewareModule), LogLevel.Verbose);
        }

        public override void Load()
        {
            
        }

        public override void Unload()
        {

        }
    }
    /// <summary>
    /// The settings, save data and session classes declare no members of their own.
    /// </summary>
    public class CrossoverSharewareModuleSettings : EverestModuleSettings
    {
    }
    public class CrossoverSharewareModuleSaveData : EverestModuleSaveData
    {
    }
    public class CrossoverSharewareModuleSession : EverestModuleSession
    {
    }
}
