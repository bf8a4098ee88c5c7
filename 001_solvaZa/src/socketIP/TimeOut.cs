/*
 * Counts down in calls, not clock time: strTime loads a count and arms it, and each decTime call
 * subtracts one, returning true only on the call that reaches zero, then disarms. abil true means
 * idle. For example, strTime(3) then decTime gives false, false, true, then false again. startTime
 * keeps the loaded value so a caller can reload the same count.
 */
using System;
using System.Runtime.CompilerServices;

namespace solvaZa.socketIP
{
    ///<summary> 
    ///className : TimeOut
    ///-----------------------
    /// gestisce degli intervalli di attesa
    ///</summary>
    public class TimeOut
    {
        object objLock;

        bool abil = true;
        int time = 0;
        int startTime = 0;

        public TimeOut()
        {
            objLock = new Object();
        }
        /// <summary> 																																	
        ///method strTime
        ///description: start time																																	
		///&param:	
		///tiMe : tempo di cronometraggio
		///</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void strTime(int tiMe)
        {
            lock (objLock)
            {
                // abil false means the countdown is running.
                abil = false;
                time = tiMe;
                startTime = tiMe;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void stopTime()
        {
            lock (objLock)
            {
                abil = true;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool decTime()
        {
            lock (objLock)
            {
                // A count of 0 or less never equals zero after a decrement, so strTime(0) never
                // fires and stays armed.
                if (!abil)
                {
                    time--;
                    if (time == 0)
                    {
                        abil = true;
                        return true;
                    }
                }
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool isAbil()
        {
            lock (objLock)
            {
                return abil;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getTime()
        {
            lock (objLock)
            {
                return time;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getStartTime()
        {
            lock (objLock)
            {
                return startTime;
            }
        }

    }
}
