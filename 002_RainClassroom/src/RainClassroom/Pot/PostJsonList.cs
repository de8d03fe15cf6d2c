using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RainClassroom.Pot
{
#if POT
    class PostJsonList:IDisposable
    {
        class Parameters
        {
            internal string URL_Sub;
            internal object DataObj;
        }

        int _sendSeek = 0;
        Thread _sendThread = null;
        List<Parameters> _msgOutList = new List<Parameters>();
        public PostJsonList()
        {

        }
        private void SendRun()
        {
            while (true)
            {
                try 
                {
                    Parameters args = null;
                    if (this._sendSeek >= this._msgOutList.Count && Monitor.TryEnter(this._msgOutList))
                    {
                        try
                        {
                            if (this._sendSeek < this._msgOutList.Count)
                            {
                                if (this._sendSeek > 0)
                                {
                                    this._msgOutList.RemoveRange(0, this._sendSeek);
                                    this._sendSeek = 0;
                                }
                            }
                            else
                            {
                                if (this._sendSeek > 0)
                                {
                                    this._msgOutList.Clear();
                                    this._sendSeek = 0;
                                }
                                Monitor.Wait(this._msgOutList);
                                continue;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch { }
                        finally
                        {
                            Monitor.Exit(this._msgOutList);
                        }
                    }
                    if (this._sendSeek < this._msgOutList.Count)
                    {
                        args = this._msgOutList[this._sendSeek];
                        if (args != null)
                        {
                            Rain.Data.CallRet ret = Utils.PostJSON(args.URL_Sub, args.DataObj, 8000, 1, 0, null);
                            if (!ret.OK && ret.StatusCode != System.Net.HttpStatusCode.BadRequest)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch { }
                this._sendSeek++;
            }
        }
        internal void SendAdd(string url_sub, object dataObj)
        {
            lock (this._msgOutList)
            {
                try
                {
                    this._msgOutList.Add(new Parameters() { URL_Sub = url_sub, DataObj = dataObj });
                    if (this._sendThread == null || !this._sendThread.IsAlive)
                    {
                        this._sendThread = new Thread(SendRun);
                        this._sendThread.IsBackground = true;
                        this._sendThread.Start();
                    }
                    Monitor.PulseAll(this._msgOutList);
                }
                catch
                { }
            }
        }
        public void Dispose()
        {
            try
            {
                if (this._sendThread != null && this._sendThread.IsAlive)
                {
                    this._sendThread.Abort();
                }
            }
            catch
            { }
            try
            {
                if (this._msgOutList != null && this._msgOutList.Count > 0)
                {
                    this._msgOutList.Clear();
                    this._sendSeek = 0;
                }
            }
            catch
            { }
        }
    }
#endif
}
