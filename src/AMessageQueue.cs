/*
 * Delivers queued messages to OnMessageArrive on a background thread, one at a time in arrival
 * order. Enqueue adds under SyncRoot and starts a worker thread only when the isDequeuing flag
 * shows none is running. The worker drains the queue and raises the event outside the lock, then
 * clears the flag and exits.
 */
using System;
using System.Collections;
using System.Threading;

namespace SiteWatcher
{
    public class AMessageQueue:Queue
    {
        private bool isDequeuing;
        
        public delegate void MessageArriveHandler(Object sender,Object message);
        
        public event MessageArriveHandler OnMessageArrive;
        
        public AMessageQueue():base()
        {   
            this.isDequeuing=false;
        }

        /// <summary>
        /// Test-and-set: returns the old flag and leaves it true, so when two threads enqueue
        /// together only the first sees false and starts a worker.
        /// </summary>
        private bool IsDeQueuing()
        {
            lock(this.SyncRoot)
            {
                bool isDequeuing=this.isDequeuing;
                if(!isDequeuing)
                {
                    this.isDequeuing=true;
                }
                return isDequeuing;
            }
        }

        public override void Enqueue(Object obj)
        {
            lock(this.SyncRoot)
            {
                base.Enqueue(obj);
                if(!this.IsDeQueuing())
                {
                    Thread t=new Thread(new ThreadStart(ProcessingArrivals));
                    t.Start();
                }

            }
        }

        private void ProcessingArrivals()
        {
            while(true)
            {
                Object obj;
                lock(this.SyncRoot)
                {
                    if(this.Count>0)
                    {
                        obj=this.Dequeue();
                    }
                    else
                    {
                        // Cleared under the same lock that Enqueue holds, so an item added after
                        // this check starts a new worker instead of waiting unprocessed.
                        this.isDequeuing=false;
                        obj=null;
                        return;

                    }
                }
                if(obj!=null)
                {
                    this.OnMessageArrive(this,obj);

                }
            }

        }   
    }
}
