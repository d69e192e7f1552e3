/*
 * Starts an action on a newly created thread, either through a Thread extension whose receiver is
 * replaced only locally or by constructing SMSTRThread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork
{
    public static class clsThreadExtensions
    {

        public static void Run(this Thread t, Action action)
        {
            t = new Thread(() => action());
            t.Start();
        }
    }

    public class SMSTRThread
    {
        private Thread t;
        public SMSTRThread(Action action)
        {
            t = new Thread(() => action());            
            t.Start();
        }
    }

}
