/*
 * Nests a Success flag two objects deep in a RainRet-derived result; both levels are created up
 * front, so Data.Data.Success starts false.
 */
namespace RainClassroom {
  public class NotifyRet : Rain.Data.RainRet {
    public NotifyInfo Data = new NotifyInfo();
  }

  public class NotifyData {
    public bool Success { get; set; }
  }

  public class NotifyInfo {
    public NotifyData Data = new NotifyData();
  }
}
