using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.REX.Framework;
using RobotOM;
using REXCommon = REX.Common;

namespace REX.AREXRobotMngr
{
    /// <summary>
    /// Entry point the host calls with its RobotApplication. Any failure is logged as critical and
    /// reported as ResultFailure or null, never thrown back to the host.
    /// </summary>
    public class Manager : IREXManager
    {
        private REX.Common.REXRobotContext RobotContext;

        public Manager()
        {
            REXCommon.REXSharedAssemblies.Initialize();
        }

        public REXResultType Execute(object Application)
        {
            try
            {
                // A non-RobotApplication argument throws InvalidCastException here, and the catch
                // below turns it into ResultFailure.
                RobotApplication Robot = (RobotApplication)Application;
                RobotContext = new REXCommon.REXRobotContext();
                REXContext Context = RobotContext.Get(REXCommon.REXVersionControl.ENG_DedicatedVersionName, REXCommon.REXVersionControl.ENG_DedicatedVersionName, Robot);
                REX.Manager.Manager RexManager = new REX.Manager.Manager();
                return RexManager.Run(Context);
            }
            catch (System.Exception e)
            {
                REXCommon.REXLogger.Log(REXCommon.REXLogger.Level.ERROR, "Manager exception catched: " + e.Message, REXCommon.REXLogger.LogCategory.CRITICAL);
            }
            return REXResultType.ResultFailure;
        }

        /// <summary>
        /// Follows dot-separated names from root, taking the first child of each name, and gives
        /// null at the first missing one. For example, "ROXML.settings.control" gives
        /// ROXML/settings/control.
        /// </summary>
        private XContainer? GetXElementFromPath(XContainer root, string path)
        {
            var names = path.Split('.');
            foreach (var name in names)
            {
                root = root.Element(name);
                if (root == null)
                    return null;
            }
            return root;

        }

        /// <summary>
        /// Gives the installed extensions without those whose settings.xml opts out for this
        /// product. Gives null on any exception. context is set before the loop, so it can hold the
        /// REXContext even when null is returned.
        /// </summary>
        public List<IREXExtensionModule>? Extensions(object Application, ref object? context)
        {
            try
            {
                RobotApplication Robot = (RobotApplication)Application;
                RobotContext = new REXCommon.REXRobotContext();
                var Context = RobotContext.Get(REXCommon.REXVersionControl.ENG_DedicatedVersionName, REXCommon.REXVersionControl.ENG_DedicatedVersionName, Robot);
                REX.Manager.Manager RexManager = new REX.Manager.Manager();
                context = Context;
                var result = RexManager.Extensions(Context);
                var removedExtensions = new List<IREXExtensionModule>();
                foreach (var module in result)
                {
                    // A module without settings.xml, or without a control element, is always kept.
                    var modulePath = Path.Combine(REXEnvironment.Current.GetModulePath(REXEnvironment.PathType.Directory, module.Name), "settings.xml");
                    if (File.Exists(modulePath))
                    {
                        var doc = XDocument.Load(modulePath);
                        var controlElement = GetXElementFromPath(doc, "ROXML.settings.control");
                        if (controlElement != null)
                        {
                            foreach (var child in controlElement.Elements("context"))
                            {
                                var nameAtr = child.Attribute("name");
                                if (nameAtr != null)
                                {
                                    // The comparison is exact and case-sensitive against the
                                    // product name.
                                    if (nameAtr.Value == REXCommon.REXController.GetProductName(ref Context))
                                    {
                                        var managerAtr = child.Attribute("manager");
                                        if (managerAtr != null)
                                        {
                                            // Only the exact value "false" removes the module; any
                                            // other value or a missing attribute keeps it.
                                            if (managerAtr.Value == "false")
                                            {
                                                removedExtensions.Add(module);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Removal waits until after the loop, because changing result while iterating it
                // would throw.
                result.RemoveAll(e => removedExtensions.Contains(e));
                return result;
            }
            catch (System.Exception e)
            {
                REXCommon.REXLogger.Log(REXCommon.REXLogger.Level.ERROR, "Manager exception catched: " + e.Message, REXCommon.REXLogger.LogCategory.CRITICAL);
            }
            return null;
        }
    }
}
