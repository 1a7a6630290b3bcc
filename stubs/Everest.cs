// Stand-in for Everest, the mod loader: a module's base types, its log levels, [CustomEntity] and
// Register, which loads a module as Everest does when it loads a mod.
using System;
using System.Collections.Generic;
using System.Reflection;
using Celeste.Mod.Entities;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public abstract Type SettingsType { get; }
        public abstract Type SessionType { get; }
        public abstract Type SaveDataType { get; }
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public abstract void Load();

        public abstract void Unload();
    }

    public class EverestModuleSettings
    {
    }

    public class EverestModuleSession
    {
    }

    public class EverestModuleSaveData
    {
    }

    public enum LogLevel { Verbose }

    // Nothing is logged here.
    public static class Logger
    {
        public static void SetLogLevel(string tag, LogLevel level)
        {
        }
    }

    public static class Everest
    {
        // Entity names of the loaded mods' [CustomEntity] classes, by which Level builds its rooms.
        public static Dictionary<string, Type> CustomEntities = new Dictionary<string, Type>();

        public static void Register(EverestModule module)
        {
            module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
            module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
            module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
            module.Load();
            foreach (Type type in module.GetType().Assembly.GetTypes())
            {
                foreach (string id in type.GetCustomAttribute<CustomEntityAttribute>()?.IDs ?? new string[0])
                {
                    CustomEntities[id] = type;
                }
            }
        }
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;

        public CustomEntityAttribute(params string[] ids)
        {
            IDs = ids;
        }
    }
}
