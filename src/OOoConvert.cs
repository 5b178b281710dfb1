/*
 * Converts one document to another format by driving an OpenOffice-style office suite through COM
 * late binding. Main checks the three arguments (source file, output folder, target extension) and
 * builds the output path from them. It then creates the ServiceManager and a Desktop, loads the
 * source hidden and read-only, and stores it to the new URL, choosing an export filter from the
 * target type. The static Service, Desktop and Document fields carry the COM objects between these
 * steps. Every error path shows a message box and calls Tidyup, which disposes the loaded document
 * and ends the application.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace OOoConvert
{
    [StandardModule]
    internal sealed class oooconvert
    {
        /// <summary>
        /// Each of these holds the late-bound COM object made by the step of the same name in Main.
        /// </summary>
        private static object Service;
        private static object Desktop;
        /// <summary>
        /// Stays null until loading succeeds, which is what lets Tidyup skip disposing when an
        /// earlier step failed.
        /// </summary>
        private static object Document;

        /// <summary>
        /// COM automation objects are used from this thread, so it runs in a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] CmdArgs)
        {
            // Tidyup ends the application, so none of the later steps run after this message.
            if (CmdArgs.GetLength(0) < 3)
            {
                Interaction.MsgBox("Invalid input params , 'fromfile' 'outdir' 'totype' ", MsgBoxStyle.OkOnly, null);
                Tidyup();
            }
            string fromfile = null;
            FileInfo fromFile = null;
            string outdir = null;
            string totype = null;
            string tofile = null;
            object[] PropValue = new object[2];
            // CompareString treats null as an empty string, so this rejects an empty fromfile or
            // totype; an empty outdir is not checked here.
            if (Operators.CompareString(CmdArgs[0].ToString(), null, false) == 0 | (Operators.CompareString(CmdArgs[2].ToString(), null, false) == 0))
            {
                Interaction.MsgBox("Invalid Params " + "\r\n" + "Fromfile: " + CmdArgs[0] + "OutDir: " + CmdArgs[1] + "ToType: " + CmdArgs[2], MsgBoxStyle.OkOnly, null);
                Tidyup();
            }
            fromfile = CmdArgs[0].ToString();
            outdir = CmdArgs[1].ToString();
            totype = CmdArgs[2].ToString();
            fromFile = new FileInfo(fromfile);
            // The output name is appended straight onto outdir, so a folder such as "C:\out" must
            // become "C:\out\" first.
            if (!outdir.EndsWith(@"\"))
            {
                outdir = outdir + @"\";
            }
            // Only the last extension is set to totype; for example "a.doc.doc" with totype "pdf"
            // becomes "a.doc.pdf", and a name without an extension gets one.
            tofile = outdir + Path.ChangeExtension(fromFile.Name, totype);
            try
            {
                // Creating the ServiceManager by its ProgID is the first COM call; if the office
                // suite cannot be reached, the failure is reported here.
                Service = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("com.sun.star.ServiceManager", ""));
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                Interaction.MsgBox("Cannot Create Service" + "\r\n" + exception.ToString(), MsgBoxStyle.OkOnly, null);
                Tidyup();
                ProjectData.ClearProjectError();
            }
            try
            {
                // The Desktop is requested from the service manager by its service name and is
                // what loads documents.
                Desktop = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(Service, null, "createInstance", new object[] { "com.sun.star.frame.Desktop" }, null, null, null));
            }
            catch (Exception exception2)
            {
                ProjectData.SetProjectError(exception2);
                Exception exception = exception2;
                Interaction.MsgBox("Cannot Create Desktop" + "\r\n" + exception.ToString(), MsgBoxStyle.OkOnly, null);
                Tidyup();
                ProjectData.ClearProjectError();
            }
            // The load options are an array of PropertyValue structs: Hidden opens the document
            // without a visible window, and ReadOnly opens it without editing.
            PropValue[0] = RuntimeHelpers.GetObjectValue(OOoPropertyValue(RuntimeHelpers.GetObjectValue(Service), "Hidden", true));
            PropValue[1] = RuntimeHelpers.GetObjectValue(OOoPropertyValue(RuntimeHelpers.GetObjectValue(Service), "ReadOnly", true));
            string loadfile = ConvertToURL(fromfile);
            try
            {
                // The arguments are the source URL, "_blank" for a new frame, search flags 0, and
                // the option array; the flag array marks arguments 0 and 3 as ones that may be
                // copied back after the call.
                object[] objArgs1 = new object[] { loadfile, "_blank", 0, PropValue };
                bool[] flagArray = new bool[] { true, false, false, true };
                object component = NewLateBinding.LateGet(Desktop, null, "LoadComponentFromURL", objArgs1, null, null, flagArray);
                // The runtime clears a flag when nothing was copied back, so loadfile and
                // PropValue are refreshed only when the call returned values for them.
                if (flagArray[0])
                {
                    loadfile = (string) Conversions.ChangeType(RuntimeHelpers.GetObjectValue(objArgs1[0]), typeof(string));
                }
                if (flagArray[3])
                {
                    PropValue = (object[]) Conversions.ChangeType(RuntimeHelpers.GetObjectValue(objArgs1[3]), typeof(object[]));
                }
                Document = RuntimeHelpers.GetObjectValue(component);
            }
            catch (Exception exception3)
            {
                ProjectData.SetProjectError(exception3);
                Exception exception = exception3;
                Interaction.MsgBox("Cannot Open: " + fromfile + " as " + loadfile + "\r\n" + exception.ToString(), MsgBoxStyle.OkOnly, null);
                Tidyup();
                ProjectData.ClearProjectError();
            }
            // The same two-slot array is reused for saving: Overwrite replaces Hidden in slot 0,
            // and slot 1 is set to a filter below.
            PropValue[0] = RuntimeHelpers.GetObjectValue(OOoPropertyValue(RuntimeHelpers.GetObjectValue(Service), "Overwrite", true));
            string lowerType = Strings.LCase(totype);
            // Only "doc", "pdf" and "html" set a filter, in any case; any other totype leaves
            // slot 1 as the ReadOnly property from loading.
            if (Operators.CompareString(lowerType, "doc", false) == 0)
            {
                PropValue[1] = RuntimeHelpers.GetObjectValue(OOoPropertyValue(RuntimeHelpers.GetObjectValue(Service), "FilterName", "MS Word 97"));
            }
            else if (Operators.CompareString(lowerType, "pdf", false) == 0)
            {
                PropValue[1] = RuntimeHelpers.GetObjectValue(OOoPropertyValue(RuntimeHelpers.GetObjectValue(Service), "FilterName", "writer_pdf_Export"));
            }
            else if (Operators.CompareString(lowerType, "html", false) == 0)
            {
                PropValue[1] = RuntimeHelpers.GetObjectValue(OOoPropertyValue(RuntimeHelpers.GetObjectValue(Service), "FilterName", "HTML (StarWriter)"));
            }
            string Saveto = ConvertToURL(tofile);
            try
            {
                object[] objArgs2 = new object[] { Saveto, PropValue };
                bool[] flagArray3 = new bool[] { true, true };
                // storeToURL writes the document to the new URL with the given options, and its
                // return value is ignored.
                NewLateBinding.LateCall(Document, null, "storeToURL", objArgs2, null, null, flagArray3, true);
                if (flagArray3[0])
                {
                    Saveto = (string) Conversions.ChangeType(RuntimeHelpers.GetObjectValue(objArgs2[0]), typeof(string));
                }
                if (flagArray3[1])
                {
                    PropValue = (object[]) Conversions.ChangeType(RuntimeHelpers.GetObjectValue(objArgs2[1]), typeof(object[]));
                }
            }
            catch (Exception exception4)
            {
                ProjectData.SetProjectError(exception4);
                Exception exception = exception4;
                Interaction.MsgBox("Cannot Save: " + tofile + " as " + Saveto + "\r\n" + exception.ToString(), MsgBoxStyle.OkOnly, null);
                Tidyup();
                ProjectData.ClearProjectError();
            }
            Tidyup();
        }

        /// <summary>
        /// Builds one PropertyValue struct through Bridge_GetStruct on a ServiceManager it creates
        /// itself, then sets its Name and Value; for example ("Overwrite", true) gives a struct
        /// named Overwrite with value true.
        /// </summary>
        public static object OOoPropertyValue(object objServiceMgr, object cName, object uValue)
        {
            objServiceMgr = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("com.sun.star.ServiceManager", ""));
            object objPropertyValue = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(objServiceMgr, null, "Bridge_GetStruct", new object[] { "com.sun.star.beans.PropertyValue" }, null, null, null));
            NewLateBinding.LateSet(objPropertyValue, null, "Name", new object[] { RuntimeHelpers.GetObjectValue(cName) }, null, null);
            NewLateBinding.LateSet(objPropertyValue, null, "Value", new object[] { RuntimeHelpers.GetObjectValue(uValue) }, null, null);
            return RuntimeHelpers.GetObjectValue(objPropertyValue);
        }

        private static void msg(string msgstring)
        {
        }

        public static string ConvertToURL(string path)
        {
            return Strings.Trim("file:///" + path.Replace(@"\", "/"));
        }

        /// <summary>
        /// Every exit from Main passes through here, and EndApp ends the process, so this never
        /// returns to its caller.
        /// </summary>
        public static void Tidyup()
        {
            try
            {
                if (Document != null)
                {
                    NewLateBinding.LateCall(Document, null, "dispose", new object[0], null, null, null, true);
                }
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                // A failed dispose is reported, but the application still ends after it.
                Interaction.MsgBox("Document Dispose" + "\r\n" + exception.ToString(), MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
            ProjectData.EndApp();
        }
    }
}
