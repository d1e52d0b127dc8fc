/// <summary>
/// Shows the result of a promotion claim as one localized text with an OK button, chosen by message
/// kind: claimed, already claimed, or expired and not found sharing one text. A claimed promotion
/// formats its chips, 0 when absent, into the text and is logged as "1"; the other known kinds log
/// "0" with 0 chips. A message of another type, or an unknown kind, cancels the popup; an unknown
/// kind first logs a warning and a zero analytic.
/// </summary>
public class Popup_PromotionDialog : PopupPainter
{
    bool isClaimedNow = false;
    int chipsCollected = 0;
    
    public override void SetPopupItemsFromMessage(PopupMessage popupMessage)
    {
        var dialog = popupMessage as Popup_Promotion;
        if(dialog == null)
        {
            Cancel();
            return;
        }
        string text = null;
        switch (dialog.message_kind)
        {
            case "already_claimed":   
                text = I2.Loc.ScriptLocalization.Get("ChipsCollected");
                SwitchToItems(new string[]{"OK"});
                break;
            case "expired":
            case "not_found":
                text = I2.Loc.ScriptLocalization.Get("ChipsExpired");
                SwitchToItems( new string[]{"OK"} );
                break;
            case "claimed":
                isClaimedNow = true;
                chipsCollected = dialog.chips.HasValue ? dialog.chips.Value : 0;
                text = string.Format(I2.Loc.ScriptLocalization.Get("ChipsCredited"), chipsCollected);
                SwitchToItems( new string[]{"OK"} );
                break;
            default:  
                ULogger.Warning()("Unhandled promotion message_kind: " + dialog.message_kind);
                AnalyticsLogger.AddLog(AnalyticLogMessage.Promo_Show, new AnalyticData(0, "0"));
                Cancel();
                return;
        }

        mainText01.text = text;
        
        var isClaimedString = isClaimedNow ? "1" : "0";
        AnalyticsLogger.AddLog(AnalyticLogMessage.Promo_Show, new AnalyticData(chipsCollected, isClaimedString));
    }
}
