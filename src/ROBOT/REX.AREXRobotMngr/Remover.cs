/*
 * Robot entry point for the remover manager, with the same flow as the modifier: it gathers
 * extension ids from the selection through REXParameters, using an empty extension name. When
 * nothing is selected and no ids are found, it uses a single empty id. When something is selected
 * but carries no ids, it leaves Modules unset, then runs REX.Manager.Remover in the context built
 * for Robot.
 */
using System.Collections.Generic;
using Autodesk.REX.Framework;
using RobotOM;

namespace REX.AREXRobotMngr
{
    public class Remover : IREXManager
    {
        private REX.Common.REXRobotContext RobotContext;
        private IRobotObjectType ObjectTypes = IRobotObjectType.I_OT_ALL; //All object types

        public Remover()
        {
            // Shared assemblies are set up before any other member is used.
            REX.Common.REXSharedAssemblies.Initialize();
        }

        public string GetExtensionName(REX.Common.REXExtensionNameContext nameContext)
        {
            // An empty name makes the parameters control's ExtensionName "".
            return "";
        }

        public REXResultType Execute(object Application)
        {
            RobotApplication Robot = (RobotApplication)Application;
            RobotContext = new REX.Common.REXRobotContext();
            REXContext Context = RobotContext.Get(REX.Common.REXVersionControl.ENG_DedicatedVersionName, REX.Common.REXVersionControl.ENG_DedicatedVersionName, Robot);
            string[]? Id = null;
            REX.Common.Robot.Parameters.REXParameters Parameters = new REX.Common.Robot.Parameters.REXParameters();
            // Setup and the selection query run only when the Robot application has parameter
            // storage.
            if (Parameters.Exists(Robot))
            {
                Parameters.Setup(Robot, GetExtensionName);
                // Null here means no selected element carries extension data.
                Id = Parameters.GetExtensionsIdFromSelection();
            }
            //Nothing selected and no extension ids found: run for all modules
            if (Robot.Project != null && Robot.Project.Structure.Selections!.Get(ObjectTypes).Count == 0 && Id == null)
            {
                Id = new string[] { "" };
            }
            REX.Manager.Remover Remover = new REX.Manager.Remover();
            // Modules is assigned only when ids exist, so with a selection but no ids the remover
            // runs with whatever Modules it had by default.
            if (Id != null)
            {
                Remover.Modules = new List<string>(Id);
            }
            // The remover's result is returned to the host unchanged.
            return Remover.Run(Context);
        }
    }
}
