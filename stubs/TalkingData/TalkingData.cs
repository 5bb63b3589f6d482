// Stand-in for the TalkingData game analytics plug-in: TalkingDataGA, TDGAKV, TDGAMission, TDGAAccount and
// TDGAVirtualCurrency. Nothing is sent anywhere: each call writes one line "TalkingData: <call>" to the log
// (standard error).
using System;
using System.Linq;

public partial class TDGAKV
{
    public string key;
    public object value;
}

static partial class TalkingDataLog
{
    internal static void Write(string call, params object[] args)
    {
        Console.Error.WriteLine("TalkingData: " + call + "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString())) + ")");
    }
}

public static partial class TalkingDataGA
{
    public static void OnEvent(string actionId, params TDGAKV[] parameters)
    {
        var kvs = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.key + "=" + p.value));
        TalkingDataLog.Write("OnEvent", actionId, "{" + kvs + "}");
    }
}

public static partial class TDGAMission
{
    public static void OnBegin(string missionId) { TalkingDataLog.Write("TDGAMission.OnBegin", missionId); }
    public static void OnCompleted(string missionId) { TalkingDataLog.Write("TDGAMission.OnCompleted", missionId); }
    public static void OnFailed(string missionId, string cause) { TalkingDataLog.Write("TDGAMission.OnFailed", missionId, cause); }
}

public partial class TDGAAccount
{
    readonly string m_accountId;

    TDGAAccount(string accountId) { m_accountId = accountId; }

    public static TDGAAccount SetAccount(string accountId)
    {
        TalkingDataLog.Write("TDGAAccount.SetAccount", accountId);
        return new TDGAAccount(accountId);
    }

    public void SetAccountName(string accountName) { TalkingDataLog.Write("TDGAAccount.SetAccountName", m_accountId, accountName); }
    public void SetAccountType(AccountType type) { TalkingDataLog.Write("TDGAAccount.SetAccountType", m_accountId, type); }
    public void SetLevel(int level) { TalkingDataLog.Write("TDGAAccount.SetLevel", m_accountId, level); }
}

public static partial class TDGAVirtualCurrency
{
    public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType,
        double virtualCurrencyAmount, string paymentType)
    {
        TalkingDataLog.Write("TDGAVirtualCurrency.OnChargeRequest", orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType);
    }

    public static void OnChargeSuccess(string orderId) { TalkingDataLog.Write("TDGAVirtualCurrency.OnChargeSuccess", orderId); }
}
