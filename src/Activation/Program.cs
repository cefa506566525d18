/*
 * Builds the machine key and today's yyyyMMdd date into the shared session, runs the licence
 * check, and opens the activation window only when the check leaves its result at 1.
 */
using System;
using System.Windows.Forms;

namespace Activation
{
    static class Program
    {
        /// <summary>
        /// 程序入口：校验授权，未授权时打开激活窗口
        /// </summary>
        [STAThread]
        static void Main()
        {
            MachineIdentity machineIdentity = new MachineIdentity();
            ConfigLoader.Session.sb = machineIdentity.BuildMachineKey();
            ConfigLoader.Session.sc = DateTime.Now.ToString("yyyyMMdd");
            machineIdentity.ValidateLicense();
            if (ConfigLoader.Session.rx == 1)
            {
                Application.Run(new ActivationForm());
            }
        }
    }
}
