/*
 * Builds the framework context for running inside the RobotOM application and caches it. On first
 * use it sets interactive local mode and the engine and product version names, plus language and
 * culture when an application is given. The product version comes from this assembly. It then
 * loads the engine and records the application object, its window handle as "REX_Parent", and its
 * default units system.
 */
using Autodesk.REX.Framework;
using System.Reflection;
using RobotOM;
using Autodesk.Common.AResourcesControl;

namespace REX.Common
{
    public class REXRobotContext
    {
        REXContext contextRef = null;

        /// <summary>
        /// The first call's result is cached; later calls return it unchanged and ignore their
        /// arguments.
        /// </summary>
        public REXContext Get(string VersionName, string RobotVersionName, RobotApplication Application)
        {
            if (contextRef != null) return contextRef;

            contextRef = new REXContext();

            contextRef.Control.Mode = REXMode.INTERACTIVE;
            contextRef.Control.ControlMode = REXControlMode.LOCAL;

            contextRef.Control.EngineVersion = VersionName;
            if (Application != null)
            {
                contextRef.Control.Language = Application.Preferences.GetLanguage(IRobotLanguage.I_L_ENGLISH_USA);
                contextRef.Control.CultureInfoName = Manager.GetCultureInfoName(contextRef.Control.Language);
            }
            contextRef.Product.Type = REXInterfaceType.ROBOT;
            contextRef.Product.VersionName = VersionName;
            REXController.SetProductVersion(ref contextRef, Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString());
            REXController.SetProductSubName(ref contextRef, "");
            REXController.SetProductSubNameDefault(ref contextRef, "");

            REXEnvironment Environment = new REXEnvironment(VersionName);
            // Runs after the product fields are set and before the application object and window
            // handle are added.
            Environment.LoadEngine(ref contextRef);


            // Added even when Application is null, so the key is always present in the new
            // context.
            contextRef.Product.Objects.Add("RobotApplication", Application);
            if (Application != null)
            {
                if (contextRef.Control.References.ContainsKey("REX_Parent")) contextRef.Control.References["REX_Parent"] = (System.IntPtr)Application.Window.Handle;
                else contextRef.Control.References.Add("REX_Parent", (System.IntPtr)Application.Window.Handle);

                if (Application.Project.Preferences.Units.UseMetricAsDefault) contextRef.Control.UnitsSystem = REXUnitsSystemType.METRIC;
                else contextRef.Control.UnitsSystem = REXUnitsSystemType.IMPERIAL;
            }
            return contextRef;
        }
    }
}
