/*
 * Declares delegate signatures for handlers of alert actions, repeat-mode values and client alert
 * action events.
 */
namespace Annotations
{
 public delegate void AlertActionHandler2(Seldevel.Alerts.Alert alert, Seldevel.Alerts.AlertAction action);
 public delegate void ValueHandler(AlertRepeatMode value);
 public delegate void ClientAlertActionHandler2(Seldevel.Alerts.IClientAlertActionEventArgs args);
}
