// Stand-in for the API contract of the "BelviLix for Revit" add-in (Welvidor.BelviLix.API and its versions V1-V5):
// not that add-in's, written from what 009's client calls. A client hands the add-in an IApiAccessServer through
// Revit's external-service registry; the add-in grants access with an object that implements the IApiAccess of
// every version it serves (a later version adds calls or arguments), or denies it with a failure code.
using System;
using System.IO;

namespace Welvidor.BelviLix.API
{
	public static class Constants
	{
		public const int IApiVersion1 = 1;
		public const int IApiVersion2 = 2;
		public const int IApiVersion3 = 3;
		public const int IApiVersion4 = 4;
		public const int IApiVersion5 = 5;
	}

	/// <summary>What every call of the API answers.</summary>
	public enum ApiResult
	{
		Success = 0,
		Failed = 1,
		ProductClassNotSupported = 2,
		BelvilixDataNotFound = 3,
		OperationAborted = 4,
		OperationFailed = 5,
		SymbolNotFound = 6,
		AdditionalSymbolNotFound = 7,
		InvalidXmlProductData = 8,
	}

	public enum ApiAccessFailureCode
	{
		ERROR_AppVersionMissmatch,
		ERROR_ApiInitializationFailed,
		ERROR_InternalError_RecurringApiRequest,
	}

	/// <summary>A client names the API it was built against; the add-in grants access only for that one.</summary>
	public interface IApiVersionDependent
	{
		Guid ApiVersionRequired { get; }
	}
}

namespace Welvidor.BelviLix.API.V1.Client
{
	public interface IApiAccessServer
	{
		void OnAccessGranted(Welvidor.BelviLix.API.V1.IApiAccess api);
		void OnAccessDenied(ApiAccessFailureCode errorCode);
	}
}

namespace Welvidor.BelviLix.API.V1
{
	public class ApiInfo
	{
		public string BelviLixVersion { get; set; }
	}

	public interface IApiAccess
	{
		IApi Api { get; }
		ApiInfo Info { get; }
	}

	public interface IApi
	{
		IProductManagement ProductManagement { get; }
	}

	public interface IProductManagement
	{
		ApiResult AddProductToDataset(MemoryStream qpdFile, int productClass, string deviceType, ref string productId);
		ApiResult StartProductInstallation(int productClass, string productId);
	}
}

namespace Welvidor.BelviLix.API.V2
{
	/// <summary>V2 serves the calls of V1.</summary>
	public interface IApiAccess
	{
		Welvidor.BelviLix.API.V1.IApi Api { get; }
	}
}

namespace Welvidor.BelviLix.API.V3
{
	public interface IApiAccess
	{
		IApi Api { get; }
	}

	/// <summary>V3 adds the project's data set.</summary>
	public interface IApi
	{
		Welvidor.BelviLix.API.V1.IProductManagement ProductManagement { get; }
		IProjectManagement ProjectManagement { get; }
	}

	public interface IProjectManagement
	{
		ApiResult GetDataset(ref MemoryStream dataSet);
	}
}

namespace Welvidor.BelviLix.API.V4
{
	public interface IApiAccess
	{
		IApi Api { get; }
	}

	public interface IApi
	{
		IProductManagement ProductManagement { get; }
		Welvidor.BelviLix.API.V3.IProjectManagement ProjectManagement { get; }
	}

	public interface IProductManagement
	{
		ApiResult AddProductToDataset(MemoryStream qpdFile, int productClass, string deviceType, ref string productId, string xmlAttributes, bool hideDialog);
		ApiResult StartProductInstallation(int productClass, string productId, string variantId);
	}
}

namespace Welvidor.BelviLix.API.V5
{
	public interface IApiAccess
	{
		IApi Api { get; }
	}

	public interface IApi
	{
		IProductManagement ProductManagement { get; }
		Welvidor.BelviLix.API.V3.IProjectManagement ProjectManagement { get; }
	}

	public interface IProductManagement
	{
		ApiResult AddProductToDataset(MemoryStream qpdFile, int productClass, string deviceType, ref string productId, string xmlAttributes, bool hideDialog);
		ApiResult StartProductInstallation(int productClass, string productId, string variantId, string preDefinedProperties);
	}
}
