// Robot's part, and no more: a Robot application of the stand-in whose objects carry the data of
// the extensions named on the command line (id=Extension), those objects selected, then the entry
// points called as Robot calls them. The extensions are the folders under $REX_ENGINE_PATH/Modules.
using System;
using System.Linq;
using Autodesk.REX.Framework;
using REX.AREXRobotMngr;
using REX.Common.Robot.Parameters;
using RobotOM;

static class Program
{
    static void Main(string[] Args)
    {
        RobotApplication Robot = new RobotApplication();
        foreach (string Pair in Args)
        {
            string[] Parts = Pair.Split('=');
            int Id = int.Parse(Parts[0]);
            REXParameters Parameters = new REXParameters();
            Parameters.Setup(Robot, NameContext => Parts[1]);
            Console.WriteLine("{0} saved on object {1}: {2}", Parts[1], Id, Parameters.SaveToHost(Id, Parts[1], "data of " + Parts[1]));
            Robot.Project!.Structure.Selections.Get(IRobotObjectType.I_OT_OBJECT).Add(Id);
        }
        object? Context = null;
        var Extensions = new Manager().Extensions(Robot, ref Context);
        Console.WriteLine("Manager.Extensions: " + (Extensions == null ? "null" : string.Join(", ", Extensions.Select(Module => Module.Name))));
        Console.WriteLine("Manager.Execute: " + new Manager().Execute(Robot));
        Console.WriteLine("Modifier.Execute: " + new Modifier().Execute(Robot));
        Console.WriteLine("Remover.Execute: " + new Remover().Execute(Robot));
    }
}
