/*
 * Starts AutoCAD through COM activation of the versioned ProgID and makes its window visible. It
 * returns null when that ProgID is not registered or activation throws a COMException. Other
 * exceptions reach the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Autodesk.AutoCAD.Interop;

namespace AcadCombineDrawings
{
    public class CadClass
    {
        public static AcadApplication GetObject()
        {
            try
            {
                //init AutoCad
                AcadApplication app;
                object obj = new object();
                Thread.Sleep(200);
                Type type;
                try
                {
                    // Only the AutoCAD registered under "AutoCAD.Application.18" is looked up, and
                    // no other version is tried.
                    type = Type.GetTypeFromProgID(string.Format("AutoCAD.Application.{0}", 18));
                }
                catch (NotImplementedException)
                {
                    //Mono has no COM activation: take the interop's application class
                    type = typeof(AcadApplication);
                }
                //this AutoCAD version is not registered
                if (type == null) return null;
                Thread.Sleep(500);
                // Fixed pauses surround creation; the cast then exposes the interop interface to
                // the caller.
                obj = Activator.CreateInstance(type);
                Thread.Sleep(500);
                app = (AcadApplication)obj;
                app.Visible = true;
                return app;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                e.Data.Clear();
                return null;
            }
        }
    }
}
