// Stand-in for the REX framework (Autodesk.REX.Framework), which hosts the extensions, and for
// Autodesk.Common.AResourcesControl: only what the project calls. Its engine folder is
// REX_ENGINE_PATH, else this assembly's folder; the modules are its Modules folders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Autodesk.REX.Framework
{
    public enum REXMode { INTERACTIVE }
    public enum REXControlMode { LOCAL }
    public enum REXInterfaceType { NONE, REX, ROBOT }
    public enum REXUnitsSystemType { METRIC, IMPERIAL }
    public enum REXResultType { ResultSuccess, ResultFailure }
    public enum REXCommandType { OBJECT, RUN }

    public class REXContext
    {
        public REXControl Control = new REXControl();
        public REXProduct Product = new REXProduct();
        public REXExtension Extension = new REXExtension();
    }

    public class REXControl
    {
        public REXMode Mode;
        public REXControlMode ControlMode;
        public REXUnitsSystemType UnitsSystem;
        public string EngineVersion = "";
        public int Language;
        public string CultureInfoName = "";
        public Dictionary<string, object> References = new Dictionary<string, object>();
    }

    public class REXProduct
    {
        public REXInterfaceType Type;
        public string VersionName = "";
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public Dictionary<string, object> Objects = new Dictionary<string, object>();
    }

    public class REXExtension
    {
        public Dictionary<string, object> References = new Dictionary<string, object>();
    }

    public class REXEnvironment
    {
        public enum PathType { Product, Directory }

        /// <summary>The environment whose engine was loaded last.</summary>
        public static REXEnvironment? Current;

        public REXEnvironment(string VersionName) { }

        internal static string EnginePath()
        {
            return Environment.GetEnvironmentVariable("REX_ENGINE_PATH") ?? Path.GetDirectoryName(typeof(REXEnvironment).Assembly.Location);
        }

        public void LoadEngine(ref REXContext Context) { Current = this; }

        /// <summary>The stand-in keeps no product settings to load.</summary>
        public void LoadProduct(ref REXContext Context) { }

        public string GetPath(PathType Type, string Name) { return Path.Combine(EnginePath(), "Products", Name); }

        public string GetModulePath(PathType Type, string Name) { return Path.Combine(EnginePath(), "Modules", Name); }
    }

    public static class REXAssemblies
    {
        /// <summary>The engine's assembly of the name asked for, or null.</summary>
        public static Assembly? Resolve(object? Sender, ResolveEventArgs Args, string VersionName, Assembly Caller)
        {
            string FilePath = Path.Combine(REXEnvironment.EnginePath(), new AssemblyName(Args.Name).Name + ".dll");
            return File.Exists(FilePath) ? Assembly.LoadFrom(FilePath) : null;
        }
    }

    public class REXCommand
    {
        public REXCommandType Type;
        public string Name;

        public REXCommand(REXCommandType Type, string Name = "")
        {
            this.Type = Type;
            this.Name = Name;
        }
    }

    public interface IREXManager
    {
        REXResultType Execute(object Application);
    }

    public interface IREXExtensionModule
    {
        string Name { get; }
    }

    public interface IREXApplication2
    {
        object Command(ref REXCommand Command);
    }

    public interface IREXLocalCommon { }
}

namespace Autodesk.Common.AResourcesControl
{
    public static class Manager
    {
        /// <summary>The culture name of a language code.</summary>
        public static string GetCultureInfoName(int Language) { return new CultureInfo(Language).Name; }
    }
}
