/*
 * Forwards game analytics events to the TalkingData SDK. It formats UI, building, module, network
 * and mission events into event names, and catches any SDK exception so it is only logged and
 * never reaches the caller.
 */
using System;
using System.Text;
using UnityEngine;

public class TDGAWrapper {
	/// <summary>
	/// Shared buffer reused across OnButtonClick calls and cleared at the start of each one.
	/// </summary>
	private static StringBuilder sb = new StringBuilder();

	public static void OnChargeRequest(string orderId, string iapId, double currencyAmount,
		string currencyType, double virtualCurrencyAmount, string paymentType) {
		try {
			TDGAVirtualCurrency.OnChargeRequest(orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnChargeSuccess(string orderId) {
		try {
			TDGAVirtualCurrency.OnChargeSuccess(orderId);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnButtonClick(MonoBehaviour button, MonoBehaviour frame) {
		try {
			sb.Clear();
			Transform current = button.transform;
			// Walks up from the button, excluding the frame, prepending each name. For frame
			// F > Panel > Row > button the path is "/Panel/Row/button".
			// If frame is not an ancestor, the walk runs to the scene root.
			while (current != frame.transform && current != null) {
				sb.Insert(0, current.name);
				sb.Insert(0, '/');
				current = current.parent;
			}
			// The event name embeds the frame name and the button path, e.g. "[ui click] frame F :
			// button /Panel/Row/button".
			TalkingDataGA.OnEvent(string.Format("[ui click] frame {0} : button {1}", frame.name, sb.ToString()), null);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnBuildingClick(string name) {
		try {
			TalkingDataGA.OnEvent(string.Format("[building] {0}", name), null);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnEventOt(string module, string sub, string explain = null) {
		try {
			// Null and empty explain both give the short form, e.g. module "Shop" and sub "Buy"
			// yield "[module] Shop+Buy".
			if (string.IsNullOrEmpty(explain)) {
				TalkingDataGA.OnEvent(string.Format("[module] {0}+{1}", module, sub), null);
			} else {
				TalkingDataGA.OnEvent(string.Format("[module] {0}+{1} : {2}", module, sub, explain), null);
			}
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnUIShowHide(string frame, bool showhide) {
		try {
			// The state goes as a parameter rather than in the name, so shows and hides share one
			// event name, with 1 for shown and 0 for hidden.
			TalkingDataGA.OnEvent(string.Format("[ui showhide] {0} showhide state : ", frame), new TDGAKV[] { new TDGAKV() { key = "state", value = showhide ? 1 : 0 } });
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnEventProto(Type proto, string app, params TDGAKV[] sparam) {
		try {
			// Only the proto type's short name is used, without its namespace; a null proto throws
			// and is logged.
			TalkingDataGA.OnEvent(string.Format("[net] {0}:{1}", proto.Name, app), sparam);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	// for mission
	public static void OnMissionBegin(string missionId) {
		try {
			TDGAMission.OnBegin(missionId);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnMissionCompleted(string missionId) {
		try {
			TDGAMission.OnCompleted(missionId);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}

	public static void OnMissionFailed(string missionId, string reason) {
		try {
			TDGAMission.OnFailed(missionId, reason);
		} catch (Exception e) {
			Util.Logger.Instance.Error(e.Message, null);
		}
	}
}
