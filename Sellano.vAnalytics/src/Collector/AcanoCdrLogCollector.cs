/*
 * Receives CDR payloads pushed over HTTP for one system and uploads each one as a document,
 * optionally forwarding it to a configured URL. The constructor takes a token from the system's
 * connection info, or creates one. Poll registers the collector with the shared receiver under
 * that token on its first call and uploads the token. The receiver then calls OnReceiving once per
 * request, and Dispose removes the registration.
 */
using NLog;
using System;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.Utils;

namespace Sellano.vAnalytics.Collector
{
    public sealed class AcanoCdrLogCollector : DataCollector, IAcanoPayloadHandler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // ReSharper disable once InconsistentNaming
        private readonly string _token;
        private bool _ready;

        private readonly HttpInterface _fwdItf;
        private readonly string _forwardUrl;

        internal AcanoCdrLogCollector(ViSystem system)
            : base(system)
        {
            var keyValuePairs = StringDataUtil.DecomposeData(system.connInfo);
            _token = null;
            // A newly created token is written back into system.connInfo, so later reads of that
            // connection info see the same token instead of a fresh one each time.
            if (!keyValuePairs.TryGetValue("Token", out _token))
            {
                _token = Guid.NewGuid().ToString();
                keyValuePairs["Token"] = _token;
                system.connInfo = StringDataUtil.ComposeData(keyValuePairs);
            }

            _forwardUrl = null;
            // _fwdItf is created only when cdrForwardUrl is present, and OnReceiving checks
            // _forwardUrl before it uses the client.
            if (keyValuePairs.TryGetValue("cdrForwardUrl", out _forwardUrl))
            {
                Logger.Info("CDR log will be forward to {0}", _forwardUrl);
                _fwdItf = new HttpInterface();
            }
            else
            {
                Logger.Warn("No CDR forwarding URL provided");
            }
        }

        public string GetUploadUrl()
        {
            var port = Helper.GetConfigValue("van.http.listener.port", "22280");
            var address = Helper.GetConfigValue("van.http.listener.address", NetworkUtil.GetDefaultIPAddress());
            return string.Format("http://{0}:{1}/adr/acano/{2}", address, port, _token);
        }

        public override bool Poll()
        {
            // Subscribing also starts the shared listener thread. _ready keeps later polls from
            // uploading the token document again.
            if (!_ready)
            {
                AcanoHttpReceiver.Instance.Subscribe(_token, this);
                UploadDocument("AcanoCdrReceiverToken", _token, (byte[]) null);
                _ready = true;
            }
            return true;
        }

        public override void Dispose()
        {
            AcanoHttpReceiver.Instance.Unsubscribe(_token);
        }

        public override TestConnectionStatus TestConnection()
        {
            return new TestConnectionStatus(true);
        }

        public void OnReceiving(string payload)
        {
            // The upload result is ignored, and a forwarding failure is logged and swallowed, so
            // the receiver still answers this request with 200.
            UploadDocument("AcanoCdrLog", null, payload);
            if (_forwardUrl != null)
            {
                try
                {
                    var resp = _fwdItf.Post(_forwardUrl, payload);
                    Logger.Debug("CDR log forwarded with response: {0}", resp);
                }
                catch (Exception e)
                {
                    Logger.Info(e, "failed to forward CDR log");
                }
            }
        }
    }
}
