// Stand-in for the "BelviLix for Revit" add-in (the maker's MEP add-in, another program): not that add-in. On start
// it adds its ribbon tab "BelviLix" and registers its API's multi-server service in Revit's external-service registry;
// a client that adds its server there and makes it active is granted access when it asks for the API version served
// here, and denied otherwise. The products given to AddProductToDataset are kept in the project's data set under a
// new id; StartProductInstallation is recorded on the product (the add-in's own placing of the instances is not
// rebuilt); GetDataset answers the data set as XML. Each call writes a line to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Welvidor.BelviLix.API;
using Welvidor.BelviLix.API.V1.Client;

namespace Welvidor.BelviLix
{
	public class BelviLixforRevit : IExternalApplication, IMultiServerService
	{
		public static readonly ExternalServiceId ApiServiceId = new ExternalServiceId(new Guid("CB418246-BE6C-4B5A-83CF-397F4BD706E7"));

		/// <summary>The API version served here, as a client names it in IApiVersionDependent.</summary>
		public static readonly Guid ApiVersion = new Guid("6D088A4B-641A-4236-BEA5-ECF57A89CF82");

		private readonly ApiAccess m_access = new ApiAccess();

		public Result OnStartup(UIControlledApplication application)
		{
			application.CreateRibbonTab("BelviLix");
			ExternalServiceRegistry.RegisterService(this);
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}

		public ExternalServiceId GetServiceId() { return ApiServiceId; }

		public string GetName() { return "BelviLix for Revit API"; }

		public void OnServersChanged(MultiServerService service, IList<Guid> oldActiveServerIds)
		{
			foreach (Guid id in service.GetActiveServerIds().Where(id => !oldActiveServerIds.Contains(id)))
			{
				IApiAccessServer client = service.GetServer(id) as IApiAccessServer;
				if (client == null)
					continue;
				IApiVersionDependent dependent = client as IApiVersionDependent;
				if (dependent != null && dependent.ApiVersionRequired == ApiVersion)
				{
					Console.WriteLine("BelviLix for Revit: API access granted to \"" + service.GetServer(id).GetName() + "\"");
					client.OnAccessGranted(m_access);
				}
				else
				{
					Console.WriteLine("BelviLix for Revit: API access denied to \"" + service.GetServer(id).GetName() + "\"");
					client.OnAccessDenied(ApiAccessFailureCode.ERROR_AppVersionMissmatch);
				}
			}
		}
	}

	/// <summary>A product of the project's data set.</summary>
	internal class DatasetProduct
	{
		internal string m_id;
		internal int m_productClass;
		internal string m_deviceType;
		internal byte[] m_qpd;
		internal string m_xmlAttributes;
		internal readonly List<XElement> m_installations = new List<XElement>();
	}

	/// <summary>The API as the add-in serves it: every version's calls, on one data set.</summary>
	internal class ApiAccess : API.V1.IApiAccess, API.V2.IApiAccess, API.V3.IApiAccess, API.V4.IApiAccess, API.V5.IApiAccess,
		API.V1.IApi, API.V3.IApi, API.V4.IApi, API.V5.IApi,
		API.V1.IProductManagement, API.V4.IProductManagement, API.V5.IProductManagement, API.V3.IProjectManagement
	{
		private readonly List<DatasetProduct> m_dataset = new List<DatasetProduct>();

		API.V1.IApi API.V1.IApiAccess.Api { get { return this; } }
		API.V1.IApi API.V2.IApiAccess.Api { get { return this; } }
		API.V3.IApi API.V3.IApiAccess.Api { get { return this; } }
		API.V4.IApi API.V4.IApiAccess.Api { get { return this; } }
		API.V5.IApi API.V5.IApiAccess.Api { get { return this; } }
		public API.V1.ApiInfo Info { get; } = new API.V1.ApiInfo { BelviLixVersion = "250" };

		API.V1.IProductManagement API.V1.IApi.ProductManagement { get { return this; } }
		API.V1.IProductManagement API.V3.IApi.ProductManagement { get { return this; } }
		API.V4.IProductManagement API.V4.IApi.ProductManagement { get { return this; } }
		API.V5.IProductManagement API.V5.IApi.ProductManagement { get { return this; } }
		API.V3.IProjectManagement API.V3.IApi.ProjectManagement { get { return this; } }
		API.V3.IProjectManagement API.V4.IApi.ProjectManagement { get { return this; } }
		API.V3.IProjectManagement API.V5.IApi.ProjectManagement { get { return this; } }

		public ApiResult AddProductToDataset(MemoryStream qpdFile, int productClass, string deviceType, ref string productId)
		{
			return AddProductToDataset(qpdFile, productClass, deviceType, ref productId, "", false);
		}

		public ApiResult AddProductToDataset(MemoryStream qpdFile, int productClass, string deviceType, ref string productId, string xmlAttributes, bool hideDialog)
		{
			if (qpdFile == null || qpdFile.Length == 0)
				return ApiResult.InvalidXmlProductData;
			DatasetProduct product = new DatasetProduct
			{
				m_id = Guid.NewGuid().ToString(),
				m_productClass = productClass,
				m_deviceType = deviceType,
				m_qpd = qpdFile.ToArray(),
				m_xmlAttributes = xmlAttributes,
			};
			m_dataset.Add(product);
			productId = product.m_id;
			Console.WriteLine("BelviLix for Revit: product " + product.m_id + " of class " + productClass + " (" + deviceType + ") added to the data set");
			return ApiResult.Success;
		}

		public ApiResult StartProductInstallation(int productClass, string productId)
		{
			return StartProductInstallation(productClass, productId, "", "");
		}

		public ApiResult StartProductInstallation(int productClass, string productId, string variantId)
		{
			return StartProductInstallation(productClass, productId, variantId, "");
		}

		public ApiResult StartProductInstallation(int productClass, string productId, string variantId, string preDefinedProperties)
		{
			DatasetProduct product = m_dataset.FirstOrDefault(p => p.m_id == productId);
			if (product == null)
				return ApiResult.BelvilixDataNotFound;
			if (product.m_productClass != productClass)
				return ApiResult.ProductClassNotSupported;
			product.m_installations.Add(new XElement("Installation", new XAttribute("VariantId", variantId ?? ""), new XAttribute("PreDefinedProperties", preDefinedProperties ?? "")));
			Console.WriteLine("BelviLix for Revit: installation of product " + productId + (string.IsNullOrEmpty(variantId) ? "" : " variant " + variantId) + " started");
			return ApiResult.Success;
		}

		public ApiResult GetDataset(ref MemoryStream dataSet)
		{
			XElement xml = new XElement("Dataset", m_dataset.Select(p => new XElement("Product",
				new XAttribute("Id", p.m_id), new XAttribute("ProductClass", p.m_productClass), new XAttribute("DeviceType", p.m_deviceType ?? ""),
				new XAttribute("Attributes", p.m_xmlAttributes ?? ""), p.m_installations, new XElement("Qpd", Convert.ToBase64String(p.m_qpd)))));
			dataSet = new MemoryStream();
			xml.Save(dataSet);
			dataSet.Position = 0;
			return ApiResult.Success;
		}
	}
}
