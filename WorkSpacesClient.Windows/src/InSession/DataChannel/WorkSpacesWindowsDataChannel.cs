/*
 * Receives server messages over a named custom data channel and forwards two kinds of them to
 * subscriber callbacks. A single lazily created instance owns a CustomComponent set to connect
 * automatically. Each payload is read as Thrift JSON into a ServerMessage and logged. The user
 * profile load and lifecycle hook status types are handed to the matching Action on a thread-pool
 * task. When the channel closes, the handlers are detached and a new component with the same name
 * and handlers replaces DataChannel.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DcvWpf;
using Photon.DataChannel.Messages;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;
using Thrift.Transport.Client;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.InSession.DataChannel
{
    // WorkSpaces windows client's class to handle the WorkSpaces data channel.
    // Placed in the Windows.InSession namespace because it is only meant to be used from InSession window.
    internal class WorkSpacesWindowsDataChannel
    {
        private static readonly ChannelName channelName = new ChannelName("photon", "PhotonMessageChannel");
        /// <summary>
        /// Set once by GetInstance under InstanceCreationLock; nothing in this class clears it.
        /// </summary>
        private static WorkSpacesWindowsDataChannel _instance;

        // Instance creation is lock protected
        private static readonly object InstanceCreationLock = new object();

        /// <summary>
        /// These are public fields, not events, so a subscriber assigning with = replaces any
        /// earlier handler. They are read when the background task runs, not when the message
        /// arrives.
        /// </summary>
        public Action<NotifyLifecycleHookStatusMessage> NotifyLifeCycleHookStatusReceived;
        public Action<NotifyUserProfileLoadStatusMessage> NotifyUserProfileLoadStatusReceived;

        /// <summary>
        /// Replaced by a new component each time the channel closes, so a caller holding an earlier
        /// reference keeps the closed one.
        /// </summary>
        public CustomComponent DataChannel { get; set; }

        private WorkSpacesWindowsDataChannel()
        {
            InitializeDataChannel();
        }

        /// <summary>
        /// Called from the constructor and again from OnChannelClosed, so every component this
        /// class creates gets all three handlers.
        /// </summary>
        private void InitializeDataChannel()
        {
            // create custom component
            DataChannel
                = new CustomComponent(channelName, new CustomComponentConfiguration { AutoConnect = true });
            DataChannel.MessageReceived += OnDataRecieved;
            DataChannel.Opened += OnChannelOpened;
            DataChannel.Closed += OnChannelClosed;
        }

        public static WorkSpacesWindowsDataChannel GetInstance()
        {
            lock (InstanceCreationLock)
            {
                // The first caller constructs the instance, which also builds and subscribes the
                // channel; later callers get that same object.
                return _instance ?? (_instance = new WorkSpacesWindowsDataChannel());
            }
        }

        private void OnChannelOpened()
        {
            Log.Info("WorkSpaces Data Channel Opened");
        }

        private void OnChannelClosed()
        {
            Log.Info("WorkSpaces Data Channel Closed.");
            //ensure that unsubscription from all the events is done
            DataChannel.MessageReceived -= OnDataRecieved;
            DataChannel.Opened -= OnChannelOpened;
            DataChannel.Closed -= OnChannelClosed;
            
            // Handlers come off the old component first, so it no longer calls into this instance,
            // and only then is the replacement built.
            InitializeDataChannel();
        }

        private void OnDataRecieved(byte[] payload)
        {
            // The whole payload is wrapped in an in-memory transport, so the read never waits on
            // the network.
            var protocol = new TJsonProtocol(new TMemoryBufferTransport(payload, new TConfiguration()));
            var message = new ServerMessage();
            using (var readTimeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                // One token bounds both the read and the blocking wait. After 10 seconds Wait
                // throws OperationCanceledException, and a failed read surfaces as
                // AggregateException. Neither is caught here, so no callback runs for that
                // payload.
                message.ReadAsync(protocol, readTimeoutCts.Token).Wait(readTimeoutCts.Token);
            }
            Log.Info($"WorkSpaces Data Channel Message Received. Message Type: {message.MessageType}");

            switch (message.MessageType)
            {
                case ServerMessageType.NotifyUserProfileLoadStatus:
                    Log.Info($"NotifyUserProfileLoadStatus Message received from the Data Channel. Message: {message.NotifyUserProfileLoadStatusMessage}");

                    // Trigger async callback to not block WorkSpaces Data Channel's read path
                    Task.Run(() => NotifyUserProfileLoadStatusReceived?.Invoke(message.NotifyUserProfileLoadStatusMessage));
                    break;
                case ServerMessageType.NotifyLifecycleHookStatus:
                    Log.Info($"NotifyLifecycleHookStatus Message received from the Data Channel. Message: {message.NotifyLifecycleHookStatusMessage}");

                    // Trigger async callback to not block WorkSpaces Data Channel's read path
                    Task.Run(() => NotifyLifeCycleHookStatusReceived?.Invoke(message.NotifyLifecycleHookStatusMessage));
                    break;
                // Any other message type is only logged, and no callback fires.
                default:
                    Log.Info($"Received message of type: {message.MessageType}. Ignoring this as it is not supported on the WorkSpaces client");
                    break;
            }
        }
    }
}
