/*
 * Obtains an AutoCAD application object through COM: looks up the versioned AutoCAD.Application
 * ProgID, creates an instance and makes its window visible. Returns null when the ProgID is not
 * registered or creation fails with a COMException; other exceptions reach the caller.
 */
using Autodesk.AutoCAD.Interop;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AcadCombineDrawings
{
	// AutoCAD版本
	enum CadVersion
	{
		Acad2013 = 190,
		Acad2014 = 191,
		Acad2015 = 200,
		Acad2016 = 201,
		Acad2017 = 210,
		Acad2018 = 220,
		Acad2019 = 230,
		Acad2020 = 231,
		Acad2024 = 243
	}

	/// <summary>
	/// 为了初始化CAD应用程序，附加AutoCAD的实例
	/// </summary>
	public class CadClass
	{
		/// <summary>
		/// 以反射的机制来实现启动AutoCAD
		/// </summary>
		public static AcadApplication GetObject()
		{
            try
            {
                Thread.Sleep(200);
                Type acadType;
                try
                {
                    acadType = Type.GetTypeFromProgID(String.Format("AutoCAD.Application.{0}", 24));
                }
                catch (NotImplementedException)
                {
                    // Mono不支持COM激活，改用互操作的应用程序类
                    acadType = typeof(AcadApplication);
                }
                // 未注册该版本的AutoCAD
                if (acadType == null)
                    return null;
                Thread.Sleep(100);
                // Activator.CreateInstance performs the COM activation for the looked-up type; a
                // COMException here is one of the cases turned into null.
                Object acadObject = Activator.CreateInstance(acadType);
                Thread.Sleep(100);
				AcadApplication acadApp = (AcadApplication)acadObject;
                acadApp.Visible = true;
                return acadApp;
            }
            catch (COMException ex)
            {
                ex.Data.Clear();
                return null;
            }
		}
	}
}
