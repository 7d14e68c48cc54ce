/*
 * A Revit external command makes sure a plan view is active, then passes the application and the
 * Revit main window handle to IsometricDrawingManager and calls Begin. The window handle is cached
 * in a static field on the first run and reused afterwards. The same CenterDocTools call on the
 * active document runs on each of the three exit paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using HYView;
using RMEDraw.IsometricDrawing;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RMEDraw
{
    [Transaction(TransactionMode.Manual)]//手动事务管理
    [Journaling(JournalingMode.UsingCommandData)]
    [Regeneration(RegenerationOption.Manual)]
    public class IsometricDrawingCMD : IExternalCommand
    {
        public static WelviVio.LIB.HYWindowHandle hWndRevit;

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // The field is static, so the handle survives between command runs and is wrapped only
            // once per session.
            if (hWndRevit == null)
            {
                hWndRevit = new WelviVio.LIB.HYWindowHandle(Process.GetCurrentProcess().MainWindowHandle);
            }

            // Any view that is not a ViewPlan triggers a switch attempt, and a failed switch ends
            // the command with the switch's own result.
            if (!(doc.ActiveView is ViewPlan))
            {
                Result bResult = SwitchView.SetUsableView(CmdViewType.PlanView, commandData);
                if (bResult !=Result.Succeeded)
                {
                    WelviVio.Revit.CenterDocTools.SynchronizeWithCentralRelinquish(commandData.Application.ActiveUIDocument.Document);
                    return bResult;
                }
            }

            try
            {
                IsometricDrawingManager menuManager = new IsometricDrawingManager(commandData.Application, hWndRevit);
                menuManager.Begin();
            }
            catch (Exception ex)
            {
                // Any exception from Begin is shown together with its stack trace, and the command
                // then reports Failed.
                WelviVio.Controls.HYMessageBox.Show(ex.Message + "-" + ex.StackTrace);
                WelviVio.Revit.CenterDocTools.SynchronizeWithCentralRelinquish(commandData.Application.ActiveUIDocument.Document);
                return Result.Failed;
            }

            WelviVio.Revit.CenterDocTools.SynchronizeWithCentralRelinquish(commandData.Application.ActiveUIDocument.Document);

            return Result.Succeeded;
        }
    }
}
