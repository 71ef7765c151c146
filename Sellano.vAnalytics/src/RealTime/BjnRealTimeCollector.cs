/*
 * Keeps a live picture of meetings and their participants for one system and reports it in two
 * ways. A background thread polls the adapter's live meeting list every few seconds and rebuilds
 * each meeting from its detail JSON. It keeps the full set in _vmrs and records new or changed
 * meetings in _updatedVmrs; both dictionaries and the _vmrEnded flag are guarded by locking _vmrs.
 * Each GetRealTimeData call from the base poll renews the token if needed, uploads a detail key
 * frame or delta frame from that shared state, and returns the adapter's meeting summary for the
 * base class to diff and upload. Static helpers turn meeting and participant JSON into Vmr and
 * Participant objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
	class BjnRealTimeCollector : RealTimeCollector
	{
		/// <summary>
		/// UTC time of the last detail key frame; starting at MinValue makes the first detail poll
		/// send a key frame.
		/// </summary>
		private DateTime _lastKeyFrame;
		private BjnAdapter _adapter;
		private Thread _refreshingThread = null;
		/// <summary>
		/// Every live meeting from the latest refresh, keyed by meeting UUID; also the lock object
		/// for _updatedVmrs and _vmrEnded.
		/// </summary>
		private Dictionary<string, Vmr> _vmrs;
		/// <summary>
		/// Meetings new or changed since the last detail frame, which form the next delta; replaced
		/// by an empty dictionary after each key or delta frame.
		/// </summary>
		private Dictionary<string, Vmr> _updatedVmrs;
		/// <summary>
		/// Set when a known meeting leaves the live list; it forces the next detail poll to send a
		/// key frame, because a delta carries only added or changed meetings and cannot express a
		/// removal.
		/// </summary>
		private bool _vmrEnded;
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
		public BjnRealTimeCollector(ViSystem system)
			: base(system)
		{
			// Default false here, overriding the base default of true, so without this setting no
			// adapter, dictionaries or thread are created.
			this.RtEnabled = system.GetConfig("rt.enabled", false);

			if (!RtEnabled)
			{
				return;
			}

			_adapter = new BjnAdapter(system);
			_lastKeyFrame = DateTime.MinValue;
			RtPollIntervalMs = system.GetConfig("rt.intervalMs", 10000);
			// Recomputed because RtPollIntervalMs now defaults to 10000 instead of 0; for example,
			// with a global interval of 5000 ms the difference is 5000 ms, which Poll sleeps after
			// each run.
			DifferenceSystemIntervalFromGlobalIntervalMs = RtPollIntervalMs - RealTimePollIntervalMs;
			
			_vmrs = new Dictionary<string, Vmr>();
			_updatedVmrs = new Dictionary<string, Vmr>();
			_vmrEnded = false;
			// Started last so the thread finds the adapter and dictionaries already created.
			StartRefreshing();
		}

		private void StartRefreshing()
		{
			// At most one refresh thread per collector; the thread clears this field when its loop
			// ends.
			if (_refreshingThread == null)
			{
				_refreshingThread = new Thread(RefreshParticipants);
				// A background thread does not keep the process alive on shutdown.
				_refreshingThread.IsBackground = true;
				_refreshingThread.Start();
			}
		}

		private void RefreshParticipants()
		{
			ServerLoggingTarget.CurrentContext = this.System.id;
			logger.Debug("Starting participant detail refreshing thread for BlueJeans system {0} #{1}", this.System.name, this.System.id);
			// Runs until Dispose clears IsActive; the flag is checked only between iterations, so
			// a refresh or sleep in progress finishes first.
			while (base.IsActive)
			{
				try
				{
					// The list request runs outside the lock, but the per-meeting detail requests
					// below run while holding it, so frame senders wait for them.
					var jsonSummary = _adapter.GetLiveMeetingList();
					lock (_vmrs)
					{
						// clear out the vmr that has ended and update the changed vmr, put the updated vmr list in changed vmrs list to be sent as delta
						if (jsonSummary.Children().Count() == 0)
						{
							// An empty list with no known meetings changes nothing; with known
							// meetings it means all of them ended.
							if (_vmrs.Count() != 0)
							{
								_vmrEnded = true;
								_vmrs.Clear();
							}
						}
						else
						{
							// Remove finished or expired vmrs
							var toRemove = new HashSet<string>();
							foreach (var pair in _vmrs)
							{
								// A known meeting missing from the current list has ended;
								// removals are gathered first because a dictionary cannot be
								// changed while it is enumerated.
								if (!jsonSummary.Children().Any(x => x["meetingUUID"].ToString() == pair.Key))
								{
									logger.Debug("Meeting {0} has ended", pair.Value.Name);
									_vmrEnded = true;
									toRemove.Add(pair.Key);
								}
							}

							foreach (var uuId in toRemove)
							{
								_vmrs.Remove(uuId);
							}

							foreach (var summary in jsonSummary.Children())
							{
								var uuId = summary["meetingUUID"].ToString();
								// Every live meeting is rebuilt from scratch each cycle, costing
								// one detail request per meeting.
								var updatedVmr = getVmrFromJson(summary, _adapter.GetLiveMeetingDetail(summary["meetingUUID"].ToString()));

								// new vmr or changed vmr
								if (!_vmrs.ContainsKey(uuId))
								{
									//new vmr
									_vmrs.Add(uuId, updatedVmr);
									// A new meeting enters both the full set and the pending
									// delta.
									_updatedVmrs.Add(uuId, updatedVmr);
								}
								else
								{
									Vmr oldVmr = _vmrs[uuId];
									// sending over 2M of delta. only send if there is change
									if (!updatedVmr.Similiar(oldVmr))
									{
										// Only on a change: the rebuilt participants get peak
										// packet loss carried over from their previous snapshot,
										// since a fresh parse has no history.
										foreach (var participant in updatedVmr.Participants)
										{
											var p = oldVmr.FindParticipant(participant.Id);
											if (p != null)
											{
												copyParticipantHistory(p, participant);
											}
										}
										// Repeated changes before the next frame overwrite the
										// pending entry, so a delta carries only the latest state
										// of each meeting.
										if (_updatedVmrs.ContainsKey(uuId))
											_updatedVmrs[uuId] = updatedVmr;
										else
											_updatedVmrs.Add(uuId, updatedVmr);
									}
									// Stored whether or not it changed, so _vmrs always holds the
									// latest fetch.
									_vmrs[uuId] = updatedVmr;
								}
							}// end foreach
						}
					}
					// The 5-second refresh pace is fixed and independent of rt.intervalMs.
					logger.Trace("Finished RefreshParticipants() for {0} #{1}", this.System.name, this.System.id);
					// wait 5 seconds for the next interval
					Thread.Sleep(5000);
				}
				catch (Exception ex)
				{
					logger.Error(ex, "Error when refreshing participant call statistics detail for BlueJeans system {0} #{1}", this.System.name, this.System.id);
					// Any failure, including one that leaves a refresh partly applied, is logged
					// and the loop retries after 10 seconds instead of 5.
					Thread.Sleep(10000);
				}
			}
			logger.Debug("Participant detail refreshing thread terminated for BlueJeans system {0} #{1}", this.System.name, this.System.id);
			_refreshingThread = null;
		}


		public override IDictionary<string, object> GetRealTimeData()
		{
			// Renews the token before any adapter request made during this poll.
			if (!_adapter.ValidateToken())
			{
				_adapter.GetToken(false);
			}

			// With detail disabled, pending changes are discarded each poll so they do not
			// accumulate.
			if (RtDetailEnabled)
			{
				PollRealtimeData();
			}
			else
			{
				lock (_vmrs)
				{
					_updatedVmrs.Clear();
				}
			}
			
			// Only this summary goes back to the base class for diffing; detail frames were
			// uploaded directly above.
			return PollSummaryStatusData();
		}

		private IDictionary<string, object> PollSummaryStatusData()
		{
			return _adapter.GetLiveMeetingSummary();
		}

		private void PollRealtimeData()
		{
			// Example: with a 60-second key interval and the last key frame 30 seconds ago, a key
			// frame goes out only if a meeting ended; otherwise a delta is sent only when changes
			// are pending.
			if (DateTime.UtcNow - _lastKeyFrame >= IntervalSendKeyFrame || _vmrEnded)
			{
				SendDetailKeyFrame();
				return;
			}

			if (_updatedVmrs.Count() > 0)
			{
				SendDetailDeltaFrame();
			}
		}

		private void SendDetailDeltaFrame()
		{
			String json = "";
			lock (_vmrs)
			{
				if (_updatedVmrs.Count != 0)
				{
					// Carries the total meeting count but only the changed meetings, as
					// UUID/meeting pairs.
					var real_time_call = new BjnDetailFrame<long, String, int, KeyValuePair<String, Vmr>[]>(this.System.id, "detail-delta", _vmrs.Count, _updatedVmrs.ToArray());
					json = ToJson(real_time_call);
					_vmrEnded = false;
					// The refresh thread starts filling a fresh pending set once this frame is
					// built.
					_updatedVmrs = new Dictionary<string, Vmr>();
				}
				Helper.UploadRealTimeSystemDoc(json);
			}
		}

		private void SendDetailKeyFrame()
		{
			String json = "";
			lock (_vmrs)
			{
				// Holds every live meeting, so it replaces any pending delta and the ended flag,
				// which are reset together.
				var real_time_call = new BjnDetailFrame<long, String, int, Vmr[]>(this.System.id, "detail-key", _vmrs.Count(), _vmrs.Values.ToArray());
				json = ToJson(real_time_call);
				_vmrEnded = false;
				_updatedVmrs = new Dictionary<string, Vmr>();
			}
			Helper.UploadRealTimeSystemDoc(json);
			// Set only after the upload returns; if it throws, the timestamp stays old and the
			// next detail poll tries a key frame again.
			_lastKeyFrame = DateTime.UtcNow;
		}

		/// <summary>
		/// Null properties are omitted, so channels that were never created do not appear in frame
		/// JSON.
		/// </summary>
		internal static String ToJson(Object obj)
		{
			var json = new JsonSerializer();
			json.NullValueHandling = NullValueHandling.Ignore;
			var stringWriter = new StringWriter();
			json.Serialize(stringWriter, obj);
			return stringWriter.ToString();
		}

		/// <summary>
		/// Builds a meeting from summary fields (UUID, title, meeting id, Unix start time) and adds
		/// one participant per detail entry; an entry that fails to parse is logged and skipped, so
		/// one bad participant does not drop the meeting.
		/// </summary>
		internal static Vmr getVmrFromJson(JToken jsonSummary, JToken jsonDetails)
		{
			var meetingUuid = jsonSummary["meetingUUID"].ToString();


			var vmr = new Vmr()
				{
					Id = jsonSummary["meetingUUID"].ToString(),
					Name = jsonSummary["title"].ToString(),
					Alias = jsonSummary["meetingId"].ToString(),
					StartTime = DateTimeUtil.ConvertUnixTimeStamp(jsonSummary["startTime"].ToString())
				};
			foreach (var ch in jsonDetails.Children())
			{
				try
				{
					vmr.AddParticipant(getParticipantFromJson(ch, meetingUuid));
				}
				catch (Exception e)
				{
					logger.Error("Exception generating participant from " + ch + ", " + e.Message + ", " + e.StackTrace);
					// ignore it.
				}
			}
			return vmr;
		}

		/// <summary>
		/// Creates channels only for directions flagged true in stats, then fills their metrics
		/// from rtpstatsList. Without stats, all channels and the call rate stay null, but the
		/// participant is still built from its identity fields.
		/// </summary>
		internal static Participant getParticipantFromJson(JToken json, string meetingUuid)
		{
			Channel TxAudio = null;
			Channel RxAudio = null;
			Channel TxVideo = null;
			Channel RxVideo = null;
			Channel TxPresentation = null;
			Channel RxPresentation = null;
			int? CallRate = null;

			if (json["stats"] == null)
				logger.Debug("stats is null for " + json.ToString());

			else
			{
				CallRate = Convert.ToInt32(json["stats"]["callRate"]);

				if ((Boolean)json["stats"]["videoRecv"])
				{
					RxVideo = new Channel() { Codec = json["stats"]["videoRecvCodec"].ToString(), Resolution = json["stats"]["videoRecvWidth"].ToString() + "x" + json["stats"]["videoRecvHeight"].ToString() };
				}

				if ((Boolean)json["stats"]["videoSend"])
				{
					// Unlike the receive side, a missing send codec or width leaves the property
					// null.
					TxVideo = new Channel() { Codec = json["stats"]["videoSendCodec"] != null ? json["stats"]["videoSendCodec"].ToString() : null, Resolution = json["stats"]["videoSendWidth"] != null ? json["stats"]["videoSendWidth"].ToString() + "x" + json["stats"]["videoSendHeight"].ToString() : null };
				}

				if ((Boolean)json["stats"]["contentRecv"])
				{
					RxPresentation = new Channel() { Codec = json["stats"]["contentRecvCodec"].ToString(), Resolution = json["stats"]["contentRecvWidth"].ToString() + "x" + json["stats"]["contentRecvHeight"].ToString() };
				}

				if ((Boolean)json["stats"]["contentSend"])
				{
					TxPresentation = new Channel() { Resolution = json["stats"]["contentSendWidth"].ToString() + "x" + json["stats"]["contentSendHeight"].ToString(), Codec = json["stats"]["contentSendCodec"].ToString() };
				}

				if ((Boolean)json["stats"]["audioRecv"])
				{
					RxAudio = new Channel() { Codec = json["stats"]["audioRecvCodec"] != null ? json["stats"]["audioRecvCodec"].ToString() : null };
				}

				if ((Boolean)json["stats"]["audioSend"])
				{
					TxAudio = new Channel() { Codec = json["stats"]["audioSendCodec"] != null ? json["stats"]["audioSendCodec"].ToString() : null };
				}

				if (json["rtpstatsList"] != null)
				{
					foreach (var rtpstats in json["rtpstatsList"].Children())
					{
						try
						{
							Channel c = null;

							// Matches each entry to a channel by media (1 for the video channels,
							// 0 for audio), direction (0 receive, 1 send) and content (True for
							// presentation); other combinations, or channels not created above,
							// are skipped.
							if (rtpstats["media"].ToString() == "1" && rtpstats["direction"].ToString() == "0" && rtpstats["content"].ToString() == "False")
							{
								c = RxVideo;
							}
							else if (rtpstats["media"].ToString() == "1" && rtpstats["direction"].ToString() == "1" && rtpstats["content"].ToString() == "False")
							{
								c = TxVideo;
							}
							else if (rtpstats["media"].ToString() == "1" && rtpstats["direction"].ToString() == "0" && rtpstats["content"].ToString() == "True")
							{
								c = RxPresentation;
							}
							else if (rtpstats["media"].ToString() == "1" && rtpstats["direction"].ToString() == "1" && rtpstats["content"].ToString() == "True")
							{
								c = TxPresentation;
							}
							else if (rtpstats["media"].ToString() == "0" && rtpstats["direction"].ToString() == "0" && rtpstats["content"].ToString() == "False")
							{
								c = RxAudio;
							}
							else if (rtpstats["media"].ToString() == "0" && rtpstats["direction"].ToString() == "1" && rtpstats["content"].ToString() == "False")
							{
								c = TxAudio;
							}

							if (c != null)
							{
								// Frame rate is applied only to video entries.
								if (rtpstats["fps"] != null && rtpstats["media"].ToString() == "1")
								{
									c.FrameRate = Convert.ToDouble(rtpstats["fps"]);
								}

								if (rtpstats["bitrate"] != null)
								{
									// Example: a bitrate of 512 is stored as 524288.
									c.BitRate = Convert.ToInt32(rtpstats["bitrate"]) * 1024;
								}

								if (rtpstats["jitter"] != null)
								{
									// Rounded to the nearest integer with banker's rounding, e.g.
									// 3.6 becomes 4 and 2.5 becomes 2.
									c.Jitter = Convert.ToInt32(Math.Round(Convert.ToDouble(rtpstats["jitter"])));
								}

								if (rtpstats["networkLoss"] != null)
								{
									// Percentages become fractions, e.g. 2.5 becomes 0.025;
									// current loss goes through UpdatePacketLoss while average
									// loss is assigned directly.
									c.UpdatePacketLoss(Convert.ToDouble(rtpstats["networkLoss"]) / 100.0);
								}

								if (rtpstats["networkAvgLoss"] != null)
								{
									c.TotalPacketLossRate = Convert.ToDouble(rtpstats["networkAvgLoss"]) / 100.0;
								}

								if (rtpstats["roundTripDelay"] != null)
								{
									// A zero or negative round trip delay leaves Latency unset.
									if (Convert.ToInt32(rtpstats["roundTripDelay"]) > 0)
									{
										c.Latency = Convert.ToInt32(rtpstats["roundTripDelay"]);
									}
								}
							}
						}
						catch (Exception e)
						{
							// A failing entry is logged and skipped; later entries are still
							// processed.
							logger.Error("Problem parsing call channel=" + rtpstats + " with stats="
									+ json["stats"] + " exception=" + e.ToString() + " stack=" + e.StackTrace + ".");
						}
					}
				}
			}

			var p = new Participant()
			{
				Id = json["callguid"].ToString(),
				Name = json["name"].ToString(),
				RemoteAddress = json["remoteAddress"].ToString(),
				StartTime = DateTimeUtil.ConvertUnixTimeStamp(json["meetingJoinTime"].ToString()),
				Encryption = json["Encryption"] != null? json["Encryption"].ToString() : json["secureCall"] != null?json["secureCall"].ToString() : "Unknown",
				BitRate = CallRate,
				vmrId = meetingUuid,
				TxVideo = TxVideo,
				RxVideo = RxVideo,
				TxAudio = TxAudio,
				RxAudio = RxAudio,
				TxPresentation = TxPresentation,
				RxPresentation = RxPresentation
			};
			return p;
		}

		/// <summary>
		/// Pairs the channel arrays slot by slot, so both must come from getChannelArray in the
		/// same order. For slots present on both sides, the old peak and its time replace the new
		/// ones unless the new peak has a value and the old one is not strictly greater. Example:
		/// old 0.05 and new 0.02 gives 0.05; old 0.01 and new 0.02 keeps 0.02.
		/// </summary>
		internal static void copyParticipantHistory(Participant from, Participant to)
		{
			var fromChannels = from.getChannelArray();
			var toChannels = to.getChannelArray();
			for (var i = 0; i < fromChannels.Length; i++)
			{
				if (toChannels[i] != null && fromChannels[i] != null)
				{
					// no update if old <= new
					if (toChannels[i].PeakPacketLoss.HasValue && !(fromChannels[i].PeakPacketLoss > toChannels[i].PeakPacketLoss))
						continue;
					toChannels[i].PeakPacketLoss = fromChannels[i].PeakPacketLoss;
					toChannels[i].PeakPacketLossTime = fromChannels[i].PeakPacketLossTime;
				}
			}
		}

		/// <summary>
		/// Builds a fresh snapshot straight from the adapter, independent of _vmrs and without
		/// taking its lock; a duplicate UUID in the list makes Add throw.
		/// </summary>
		internal Dictionary<String, Vmr> getActiveVmrs()
		{
			JToken jsonSummary = _adapter.GetLiveMeetingList();
			var dictionary = new Dictionary<String, Vmr>();
			foreach (var summary in jsonSummary.Children())
			{
				var details = _adapter.GetLiveMeetingDetail(summary["meetingUUID"].ToString());
				Vmr vmr = getVmrFromJson(summary, details);
				dictionary.Add(vmr.Id, vmr);
			}
			return dictionary;
		}
	}
}
