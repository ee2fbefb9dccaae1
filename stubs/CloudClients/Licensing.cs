/*
 * Replacement for the Google.Apis.Licensing.v1 package, which no registry here serves: only the
 * Licensing call that MSOLcsharp makes (licenseAssignments.listForProduct) and the fields it reads, as
 * a service and a request on Google.Apis, so the credential, the REST call, the JSON and the errors
 * are the library's own. Its root is GOOGLE_APIS_BASE_URI when set, else Google's.
 */
using System;
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.Licensing.v1.Data;

namespace Google.Apis.Licensing.v1
{
    public class LicensingService : BaseClientService
    {
        public LicensingService(Initializer initializer) : base(initializer)
        {
            LicenseAssignments = new LicenseAssignmentsResource(this);
        }

        public override string Name => "licensing";
        public override string BaseUri => GetEffectiveUri(BaseUriOverride ?? Environment.GetEnvironmentVariable("GOOGLE_APIS_BASE_URI"), "https://licensing.googleapis.com/");
        public override string BasePath => "";
        public override IList<string> Features => new string[0];

        public virtual LicenseAssignmentsResource LicenseAssignments { get; }

        public class Scope
        {
            public static string AppsLicensing = "https://www.googleapis.com/auth/apps.licensing";
        }
    }

    public class LicenseAssignmentsResource
    {
        readonly IClientService service;

        public LicenseAssignmentsResource(IClientService service)
        {
            this.service = service;
        }

        public virtual ListForProductRequest ListForProduct(string productId, string customerId)
        {
            return new ListForProductRequest(service, productId, customerId);
        }

        public class ListForProductRequest : ClientServiceRequest<LicenseAssignmentList>
        {
            public ListForProductRequest(IClientService service, string productId, string customerId) : base(service)
            {
                ProductId = productId;
                CustomerId = customerId;
                InitParameters();
            }

            [RequestParameter("productId", RequestParameterType.Path)]
            public virtual string ProductId { get; private set; }

            [RequestParameter("customerId", RequestParameterType.Query)]
            public virtual string CustomerId { get; private set; }

            /// <summary>
            /// The library's request also has a maxResults query parameter; this stub has none, so
            /// the page size is left to the server.
            /// </summary>
            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            public override string MethodName => "listForProduct";
            public override string HttpMethod => "GET";
            public override string RestPath => "apps/licensing/v1/product/{productId}/users";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("productId", new Parameter { Name = "productId", IsRequired = true, ParameterType = "path" });
                RequestParameters.Add("customerId", new Parameter { Name = "customerId", IsRequired = true, ParameterType = "query" });
                RequestParameters.Add("pageToken", new Parameter { Name = "pageToken", IsRequired = false, ParameterType = "query" });
            }
        }
    }
}

namespace Google.Apis.Licensing.v1.Data
{
    public class LicenseAssignmentList : IDirectResponseSchema
    {
        public virtual IList<LicenseAssignment> Items { get; set; }
        public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>
    /// The library's LicenseAssignment also carries userId, productId, skuName and more; this stub
    /// keeps only SkuId.
    /// </summary>
    public class LicenseAssignment
    {
        public virtual string SkuId { get; set; }
    }
}
