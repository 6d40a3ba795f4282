/*
 * Static helpers that keep run settings in a framework context as keyed entries. Strings, window
 * handles and paths go in `Extension.References`, and product names, versions and data go in
 * `Product.Data`. Each setter inserts the key or overwrites it, so repeated calls never duplicate
 * it. Product data is stored under names extended with the product name and sub-name, and read
 * back by trying the most specific names first. Other helpers locate product bitmaps and send
 * commands to an application object. `localCommon` caches one loaded instance for the whole
 * process.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.REX.Framework;
using System.Windows.Forms;

namespace REX.Common
{
    static class REXController
    {
        static IREXLocalCommon localCommon = null;

        /// <summary>
        /// Stores a caller-given name under "REX_RunContext", overwriting any earlier value.
        /// </summary>
        public static void SetRunContext(ref REXContext Context, string Name) {
            if (Context.Extension.References.ContainsKey("REX_RunContext")) Context.Extension.References["REX_RunContext"] = Name;
            else Context.Extension.References.Add("REX_RunContext", Name);
        }

        /// <summary>
        /// Same key as `SetRunContext`, but the value is the product type's enum name.
        /// </summary>
        public static void SetAPIRunContext(ref REXContext Context)
        {
            string Name = Context.Product.Type.ToString();
            if (Context.Extension.References.ContainsKey("REX_RunContext")) Context.Extension.References["REX_RunContext"] = Name;
            else Context.Extension.References.Add("REX_RunContext", Name);
        }

        /// <summary>
        /// Returns "" when no template path has been stored.
        /// </summary>
        public static string GetTemplatePath(ref REXContext Context)
        {
            if (Context.Extension.References.ContainsKey("REX_TemplatePath"))
            {
                return (string)Context.Extension.References["REX_TemplatePath"];
            }
            return "";
        }

        public static void SetParent(REXContext Context, Object ParentWindow)
        {
            if (Context.Extension.References.ContainsKey("REX_Parent")) Context.Extension.References["REX_Parent"] = ParentWindow;
            else Context.Extension.References.Add("REX_Parent", ParentWindow);
        }

        public static void SetParentCurrent(REXContext Context, Object ParentWindow)
        {
            if (Context.Extension.References.ContainsKey("REX_ParentCurrent")) Context.Extension.References["REX_ParentCurrent"] = ParentWindow;
            else Context.Extension.References.Add("REX_ParentCurrent", ParentWindow);
        }

        public static void SetParent(REXContext Context, IntPtr ParentWindow)
        {
            if (Context.Extension.References.ContainsKey("REX_Parent")) Context.Extension.References["REX_Parent"] = ParentWindow;
            else Context.Extension.References.Add("REX_Parent", ParentWindow);
        }

        public static void SetParentCurrent(REXContext Context, IntPtr ParentWindow)
        {

            if (Context.Extension.References.ContainsKey("REX_ParentCurrent")) Context.Extension.References["REX_ParentCurrent"] = ParentWindow;
            else Context.Extension.References.Add("REX_ParentCurrent", ParentWindow);
        }

        public static void SetTemplatePath(ref REXContext Context, string TemplatePath)
        {
            if (Context.Extension.References.ContainsKey("REX_TemplatePath")) Context.Extension.References["REX_TemplatePath"] = TemplatePath;
            else Context.Extension.References.Add("REX_TemplatePath", TemplatePath);
        }

        /// <summary>
        /// Falls back to the product type's enum name when no name is stored or the stored one is
        /// "". Because of this, callers of this method rarely see an empty name.
        /// </summary>
        public static string GetProductName(ref REXContext Context)
        {
            string ProductName = "";
            if (Context.Product.Data.ContainsKey("REX_ProductName")) ProductName = Context.Product.Data["REX_ProductName"];
            if (ProductName == "") ProductName = Context.Product.Type.ToString();
            return ProductName;
        }

        public static void SetProductName(ref REXContext Context, string ProductName)
        {
            if (Context.Product.Data.ContainsKey("REX_ProductName")) Context.Product.Data["REX_ProductName"] = ProductName;
            else Context.Product.Data.Add("REX_ProductName", ProductName);
        }

        public static string GetProductSubName(ref REXContext Context)
        {
            if (Context.Product.Data.ContainsKey("REX_ProductSubName")) return Context.Product.Data["REX_ProductSubName"];
            return "";
        }

        public static void SetProductSubName(ref REXContext Context, string ProductSubName)
        {
            if (Context.Product.Data.ContainsKey("REX_ProductSubName")) Context.Product.Data["REX_ProductSubName"] = ProductSubName;
            else Context.Product.Data.Add("REX_ProductSubName", ProductSubName);
        }

        public static string GetProductSubNameDefault(ref REXContext Context)
        {
            if (Context.Product.Data.ContainsKey("REX_ProductSubNameDefault")) return Context.Product.Data["REX_ProductSubNameDefault"];
            return "";
        }

        public static void SetProductSubNameDefault(ref REXContext Context, string ProductSubNameDefault)
        {
            if (Context.Product.Data.ContainsKey("REX_ProductSubNameDefault")) Context.Product.Data["REX_ProductSubNameDefault"] = ProductSubNameDefault;
            else Context.Product.Data.Add("REX_ProductSubNameDefault", ProductSubNameDefault);
        }

        public static string GetProductVersionName(ref REXContext Context)
        {
            return Context.Product.VersionName;
        }

        public static void SetProductVersionName(ref REXContext Context, string ProductVersionName)
        {
            Context.Product.VersionName = ProductVersionName;
        }
        public static string GetProductVersion(ref REXContext Context)
        {
            if (Context.Product.Data.ContainsKey("ProductVersion")) return Context.Product.Data["ProductVersion"];
            return "";
        }

        public static void SetProductVersion(ref REXContext Context, string ProductVersion)
        {
            if (Context.Product.Data.ContainsKey("ProductVersion")) Context.Product.Data["ProductVersion"] = ProductVersion;
            else Context.Product.Data.Add("ProductVersion", ProductVersion);
        }

        public static string GetProductURL(ref REXContext Context)
        {
            return GetProductData(ref Context, "REX_URL");
        }

        public static void SetProductURL(ref REXContext Context, string URL)
        {
            SetProductData(ref Context, "REX_URL", URL);
        }

        public static string GetProductFeedbackURL(ref REXContext Context)
        {
            return GetProductData(ref Context, "REX_FeedbackURL");
        }

        public static void SetProductFeedbackURL(ref REXContext Context, string URL)
        {
            SetProductData(ref Context, "REX_FeedbackURL", URL);
        }

        /// <summary>
        /// Lookup order, e.g. DataName "REX_URL", product "ROBOT", sub-name "S": "REX_URL.S",
        /// "REX_URL.ROBOT.S", "REX_URL.ROBOT", then "REX_URL". The stored default sub-name replaces
        /// an empty sub-name.
        /// </summary>
        public static string GetProductData(ref REXContext Context, string DataName)
        {
            string ProductName = GetProductName(ref Context);
            string ProductSubName = GetProductSubName(ref Context);
            string ProductData = "";
            List<String> DataNameTries = new List<String>();

            if (ProductSubName == "" && Context.Product.Data.ContainsKey("REX_ProductSubNameDefault")) ProductSubName = Context.Product.Data["REX_ProductSubNameDefault"];
            if (ProductSubName != "")
            {
                DataNameTries.Add(DataName + "." + ProductSubName);
                if (ProductName != "") DataNameTries.Add(DataName + "." + ProductName + "." + ProductSubName);
            }
            if (ProductName != "") DataNameTries.Add(DataName + "." + ProductName);
            DataNameTries.Add(DataName);
            foreach (String DataNameNew in DataNameTries)
            {
                // A key that is missing or holds an empty value leaves `ProductData` empty, so the
                // loop goes on to the next, less specific name.
                if (Context.Product.Data.ContainsKey(DataNameNew)) ProductData = Context.Product.Data[DataNameNew];
                if (!String.IsNullOrEmpty(ProductData)) break;
            }
            return ProductData;
        }

        /// <summary>
        /// Writes only the most specific name, e.g. "REX_URL.ROBOT.S"; unlike the getter, it does
        /// not apply the default sub-name.
        /// </summary>
        public static void SetProductData(ref REXContext Context, string DataName, string DataValue)
        {
            string ProductName = GetProductName(ref Context);
            string ProductSubName = GetProductSubName(ref Context);

            if (ProductName != "")
            {
                DataName = DataName + "." + ProductName;
            }
            if (ProductSubName != "")
            {
                DataName = DataName + "." + ProductSubName;

            }
            if (Context.Product.Data.ContainsKey(DataName)) Context.Product.Data[DataName] = DataValue;
            else Context.Product.Data.Add(DataName, DataValue);
        }

        /// <summary>
        /// When another product type is asked for (other than NONE and REX), a fresh context for
        /// that type is loaded so its own bitmap entry and product folder are used. Returns null if
        /// no entry exists or the combined file is missing.
        /// </summary>
        public static string GetProductBitmapFullPath(REXContext Context, REXEnvironment Env, REXInterfaceType IntType, bool Small)
        {
            REXContext ContextALT;
            if (Context.Product.Type != IntType && IntType != REXInterfaceType.NONE && IntType != REXInterfaceType.REX)
            {
                ContextALT = new REXContext();
                ContextALT.Product.Type = IntType;
                Env.LoadProduct(ref ContextALT);
            }
            else
            {
                ContextALT = Context;
            }

            string ProductBitmapPath;
            if (Small) ProductBitmapPath = REXController.GetProductData(ref ContextALT, "REX_Bitmap_16"); else ProductBitmapPath = REXController.GetProductData(ref ContextALT, "REX_Bitmap_32");
            if (!String.IsNullOrEmpty(ProductBitmapPath))
            {
                string FilePath = Path.Combine(Env.GetPath(REXEnvironment.PathType.Product, ContextALT.Product.Type.ToString()), ProductBitmapPath);
                if (File.Exists(FilePath)) return FilePath;
            }
            return null;
        }
        public static string GetProductBitmapFullPath(REXContext Context, REXEnvironment Env, bool Small)
        {
            return REXController.GetProductBitmapFullPath(Context, Env, Context.Product.Type, Small);
        }
        
        /// <summary>
        /// Sends an OBJECT command named "APIInterface"; a null application or any exception gives
        /// null.
        /// </summary>
        public static Object QueryAPIObject(IREXApplication2 App)
        {
            try
            {
                if (App == null) return null;
                REXCommand Command = new REXCommand(REXCommandType.OBJECT, "APIInterface");
                Object returnValue = App.Command(ref Command);
                if (returnValue != null) return returnValue;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Sends a RUN command and returns its result; a null application or any exception gives
        /// null.
        /// </summary>
        public static Object CommandRun(IREXApplication2 App)
        {
            try
            {
                if (App == null) return null;
                REXCommand Command = new REXCommand(REXCommandType.RUN);
                Object returnValue = App.Command(ref Command);
                return returnValue;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Resolved once per process with the first context's version name. A failed resolve leaves
        /// the field null, so the next call tries again.
        /// </summary>
        public static IREXLocalCommon GetREXLocalCommon(ref REXContext context)
        {
            if (localCommon == null)
            {
                try
                {
                    string Version = GetProductVersionName(ref context);
                    localCommon = (IREXLocalCommon)REXAssemblies.Resolve(null, new ResolveEventArgs("REX.Foundation, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"), Version, System.Reflection.Assembly.GetExecutingAssembly()).CreateInstance("REX.Common.REXLocalCommon");
                }
                catch { }
            }
            return localCommon;
        }
    }
}
