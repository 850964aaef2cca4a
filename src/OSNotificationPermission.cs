/// <summary>
/// Declares three notification permission states; NotDetermined is 0 and therefore the default.
/// </summary>
public enum OSNotificationPermission
{
  NotDetermined,
  Denied,
  Authorized,
}
