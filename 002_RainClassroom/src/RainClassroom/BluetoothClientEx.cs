/*
 * Wraps an InTheHand BluetoothClient for one remote device, keeping the service Guid used to
 * connect, a flag for whether the link carries files, and per-link state such as a user number,
 * last receive time and a buffer of file bytes. Callers connect through Connect, which retries
 * when an attempt throws. They read and write through the lazily fetched Stream and send through
 * Send, which hands this object to DataTransmission. Close shuts the socket and drops the client,
 * after which IsConnected reports false.
 */
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.IO;

namespace RainClassroom
{
    /// <summary>
    /// 蓝牙设备类
    /// </summary>
    public class BluetoothClientEx
    {
        /// <summary>
        /// 是否用于发送文件
        /// </summary>
        bool _IsFile;

        /// <summary>
        /// 蓝牙设备地址
        /// </summary>
        string _Address = string.Empty;

        /// <summary>
        /// 服务
        /// </summary>
        Guid _Service;

        /// <summary>
        /// 蓝牙设备
        /// </summary>
        BluetoothClient _BluetoothClient;

        /// <summary>
        /// 用户编号
        /// </summary>
        int _UserID;

        /// <summary>
        /// 设备的流
        /// </summary>
        Stream _Stream;

        /// <summary>
        /// 最后一次接收到数据的时间
        /// </summary>
        DateTime _LastReceiveTime = DateTime.MinValue;

        /// <summary>
        /// 文件解析后的数据
        /// </summary>
        List<byte> _FileBytes = new List<byte>();

        /// <summary>
        /// Wraps an existing client, and the Guid given here is the service that Connect passes to
        /// it.
        /// </summary>
        public BluetoothClientEx(BluetoothClient bc, bool isFile, Guid service)
        {
            _BluetoothClient = bc;
            _IsFile = isFile;
            _Service = service;
        }

        /// <summary>
        /// Leaves the client and service unset, so Address, Connect and Stream need a client this
        /// constructor does not supply, while IsConnected reports false.
        /// </summary>
        public BluetoothClientEx(bool isFile)
        {
            _IsFile = isFile;
        }

        public string Address
        {
            get
            {
                // The address is read from the remote endpoint once and cached, so later reads
                // skip the client.
                if (string.IsNullOrEmpty(_Address))
                {
                    _Address = _BluetoothClient.RemoteEndPoint.Address.ToString();
                }
                return _Address;
            }
        }

        public bool IsFile
        {
            get
            {
                return _IsFile;
            }
        }

        public Guid Service
        {
            get
            {
                return _Service;
            }
        }

        public BluetoothClient BluetoothClient
        {
            get
            {
                return _BluetoothClient;
            }
        }

        public int UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                _UserID = value;
            }
        }

        /// <summary>
        /// Holds DateTime.MinValue until a caller sets it, since nothing in this class updates it.
        /// </summary>
        public DateTime LastReceiveTime
        {
            get
            {
                return _LastReceiveTime;
            }
            set
            {
                _LastReceiveTime = value;
            }
        }

        /// <summary>
        /// 连接蓝牙设备
        /// </summary>
        public bool Connect(int retryTimes = 3, int sleep = 100)
        {
            // Only an exception leads to retries; a call that returns without throwing but leaves
            // Connected false returns false at once.
            try
            {
                _BluetoothClient.Connect(_BluetoothClient.RemoteEndPoint.Address, _Service);
                return _BluetoothClient.Connected;
            }
            catch
            {
                while (retryTimes > 0)
                {
                    retryTimes--;
                    // Each retry is a single attempt, so the device is tried at most 1 + retryTimes
                    // times before false is returned.
                    if (Connect(0, sleep))
                    {
                        return true;
                    }
                    // The sleep follows every failed retry, the last included, so retryTimes 3 and
                    // sleep 100 give up to four attempts and about 300 ms of waiting.
                    System.Threading.Thread.Sleep(sleep);
                }
                return false;
            }
        }

        /// <summary>
        /// 获取流
        /// </summary>
        public Stream Stream
        {
            get
            {
                // The stream is fetched from the client on first read and then reused, and this
                // class never clears it.
                if (_Stream == null)
                {
                    _Stream = _BluetoothClient.GetStream();
                }
                return _Stream;
            }
        }

        /// <summary>
        /// 文件数据
        /// </summary>
        public List<byte> FileBytes
        {
            get
            {
                // The same list instance is returned each time, so callers fill and read one
                // shared buffer.
                return _FileBytes;
            }
        }

        /// <summary>
        /// 关闭蓝牙
        /// </summary>
        public void Close()
        {
            try
            {
                if (_BluetoothClient == null || _BluetoothClient.Client == null)
                {
                    return;
                }
                // Shutdown in both directions runs only while the socket is connected, and the
                // socket is then closed and detached before the client itself is closed.
                if (_BluetoothClient.Client.Connected)
                {
                    _BluetoothClient.Client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    _BluetoothClient.Client.Close();
                    _BluetoothClient.Client = null;
                }
                _BluetoothClient.Close();
                // Clearing the field makes IsConnected false and makes a second Close return at
                // the null check; any exception during teardown is swallowed.
                _BluetoothClient = null;
            }
            catch
            {

            }
        }

        public bool IsConnected
        {
            get
            {
                return _BluetoothClient != null && _BluetoothClient.Connected;
            }
        }

        /// <summary>
        /// 发送文本
        /// </summary>
        /// <param name="msgId">消息ID，拆包合包时用</param>
        /// <param name="fileName">文件名，传文件时用</param>
        /// <param name="msgBytes">文件内容，传文件时用</param>
        /// <param name="isQiniu">true为七牛模式，自已云端模式，不传文件时用</param>
        public bool Send(string msg, string msgId = null, string fileName = null, byte[] msgBytes = null, bool isQiniu = false)
        {
            // Passes this client with every argument to DataTransmission.Send and returns its
            // result unchanged.
            return DataTransmission.Send(this, msg, msgId, fileName, msgBytes, isQiniu);
        }
    }
}
