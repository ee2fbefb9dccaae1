/*
 * Replacement for the Google.Apis.Admin.Directory.directory_v1 package, which no registry here serves:
 * only the Directory call that MSOLcsharp makes (customers.get) and the customer field it reads, as a service
 * and a request on Google.Apis, so the credential, the REST call, the JSON and the errors are the
 * library's own. Its root is GOOGLE_APIS_BASE_URI when set, else Google's.
 */
using System;
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.Admin.Directory.directory_v1.Data;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService : BaseClientService
    {
        public DirectoryService(Initializer initializer) : base(initializer)
        {
            Customers = new CustomersResource(this);
        }

        public override string Name => "admin";
        public override string BaseUri => GetEffectiveUri(BaseUriOverride ?? Environment.GetEnvironmentVariable("GOOGLE_APIS_BASE_URI"), "https://admin.googleapis.com/");
        public override string BasePath => "";
        public override IList<string> Features => new string[0];

        public virtual CustomersResource Customers { get; }

        public class Scope
        {
            public static string AdminDirectoryCustomerReadonly = "https://www.googleapis.com/auth/admin.directory.customer.readonly";
            public static string AdminDirectoryUserReadonly = "https://www.googleapis.com/auth/admin.directory.user.readonly";
        }
    }

    public class CustomersResource
    {
        readonly IClientService service;

        public CustomersResource(IClientService service)
        {
            this.service = service;
        }

        public virtual GetRequest Get(string customerKey)
        {
            return new GetRequest(service, customerKey);
        }

        public class GetRequest : ClientServiceRequest<Customer>
        {
            public GetRequest(IClientService service, string customerKey) : base(service)
            {
                CustomerKey = customerKey;
                InitParameters();
            }

            [RequestParameter("customerKey", RequestParameterType.Path)]
            public virtual string CustomerKey { get; private set; }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "admin/directory/v1/customers/{customerKey}";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("customerKey", new Parameter { Name = "customerKey", IsRequired = true, ParameterType = "path" });
            }
        }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class Customer : IDirectResponseSchema
    {
        public virtual string Id { get; set; }
        public virtual string ETag { get; set; }
    }
}
