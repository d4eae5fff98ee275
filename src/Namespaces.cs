// Namespaces that the service's using directives name and that hold no type it needs.
namespace GARRERIA.Tools { }
namespace GARRERIA.Base.Database.SQL { }
namespace GARRERIA.ShareBusiness.Base { }
namespace GARRERIA.ShareBusiness.Core { }
namespace GARRERIA.ShareBusiness.Common { }
namespace GARRERIA.ShareBusiness.Systems { }
namespace GARRERIA.HRMBusiness.Common { }
namespace GARRERIA.HRMBusiness.Decisions { }
namespace GARRERIA.HRMBusiness.Payroll.FT { }
namespace GARRERIA.HRMBusiness.TimeKeeping.Reports { }
namespace Microsoft.Practices.EnterpriseLibrary.Global.Validation { }
