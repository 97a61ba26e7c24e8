// Namespaces that some files import and take nothing from.
namespace Com.HP.HPLIP { }
namespace Com.HP.HPLIP.Configuration { }
namespace Com.HP.HPLIP.Messaging.DeviceEvent { }
namespace Com.HP.App.HPTools.IO { }
namespace Com.HP.App.HPTools.HPDeviceSimpleState { }
namespace Com.HP.App.HPTools.HPDeviceAlertsState { }
namespace Com.HP.App.HPToolkit.HPFxApi { }
