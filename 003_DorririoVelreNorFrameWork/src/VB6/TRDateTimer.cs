/*
 * Polls the screen cursor every 10 ms and raises MouseEnter or MouseExit when the cursor crosses
 * into or out of a fixed rectangle, writing a line to a log file on every tick. Starten builds the
 * rectangle, opens the log and starts the timer. On each tick OnTimedEvent compares the cursor
 * with the rectangle and with the last state kept in _bEnter. Stoppen stops the timer and closes
 * the log, so Starten must have run before it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.VB6
{
    /// <summary>
    /// ComSourceInterfaces lets COM clients receive MouseEnter and MouseExit as events through the
    /// ITRDateTimer interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("TRFrameWork.TRDateTimer")]
    [ComSourceInterfaces(typeof(ITRDateTimer))]
    public class TRDateTimer
    {
        //Timer-Event
        public delegate void delEvent();

        public event delEvent MouseEnter;
        public event delEvent MouseExit;

        /// <summary>
        /// Starts as true, so a first tick with the cursor outside raises MouseExit, while a first
        /// tick inside raises nothing.
        /// </summary>
        private bool _bEnter = true;
        private Rectangle _border;
        StreamWriter sw;
        System.Timers.Timer aTimer;

        public void Starten(int l, int t, int w, int h)
        {
            // w and h are read as right and bottom coordinates, not sizes: Starten(100, 50, 300,
            // 200) gives a rectangle at (100, 50) of 200 by 150, spanning X 100..300 and Y
            // 50..200.
            _border = new Rectangle(l, t, w - l, h - t);

            // Each call overwrites the log file, and AutoFlush writes every line to disk at once.
            sw = new StreamWriter(@"C:\Test.log");
            sw.AutoFlush = true;

            sw.WriteLine("X = " + _border.Left.ToString() + " - " + (_border.Left + _border.Width).ToString());
            sw.WriteLine("Y = " + _border.Top.ToString() + " - " + (_border.Top + _border.Height).ToString());

            // Create a timer
            aTimer = new System.Timers.Timer();

            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += OnTimedEvent;

            // 0,01 second Interval
            aTimer.Interval = 10;

            // Start the timer
            aTimer.Enabled = true;
        }

        public bool bEnter
        {
            get
            {
                return _bEnter;
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread, so subscribers are called on that thread.
        /// Rectangle.Contains counts the left and top edges as inside and the right and bottom
        /// edges as outside. An event fires only when the state flips; repeated ticks on the same
        /// side just log.
        /// </summary>
        private void OnTimedEvent( Object source, ElapsedEventArgs e )
        {
            try
            {
                string sMsg = "OnTimedEvent: " + System.Windows.Forms.Cursor.Position.ToString() + @": ";
                if( _border.Contains( System.Windows.Forms.Cursor.Position ) )
                {
                    sMsg += "MouseEnter";

                    if( !_bEnter )
                    {
                        _bEnter = true;

                        if( MouseEnter != null )
                        {
                            sMsg += " + RaiseEvent";
                            sw.WriteLine( sMsg );
                            MouseEnter();
                            sw.WriteLine( "AFTER MouseEnter();");
                        }
                        else
                        {
                            sMsg += " (MouseEnter = null)";
                            sw.WriteLine( sMsg );
                        }
                    }
                    else
                    {
                        sMsg += " (bEnter = True)";
                        sw.WriteLine( sMsg );
                    }
                }
                else
                {
                    sMsg += "MouseExit";

                    if( _bEnter )
                    {
                        _bEnter = false;

                        if( MouseExit != null )
                        {
                            sMsg += " + RaiseEvent";
                            sw.WriteLine( sMsg );
                            MouseExit();
                            sw.WriteLine( "AFTER MouseExit();" );                            
                        }
                        else
                        {
                            sMsg += " (MouseExit = null)";
                            sw.WriteLine( sMsg );
                        }
                    }
                    else
                    {
                        sMsg += " (bEnter = False)";
                        sw.WriteLine( sMsg );
                    }
                }
            }
            catch( Exception ex )
            {
                // Any exception, including one thrown by a subscriber, is written to the log and
                // ends that tick, while the timer keeps firing.
                sw.WriteLine( ex.Message );
            }
        }

        /// <summary>
        /// Needs a prior Starten, since aTimer and sw are created there.
        /// </summary>
        public void Stoppen()
        {
            aTimer.Stop();
            sw.WriteLine( "Stoppen" );
            sw.Close();
        }
    }
}
