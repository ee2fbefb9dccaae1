/*
 * Replacement for the Google.Apis.Admin.Directory.directory_v1 package, which no registry here serves:
 * only the Directory call that MSOLcsharp makes (users.get) and the user field it reads, as a service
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
            Users = new UsersResource(this);
        }

        public override string Name => "admin";
        public override string BaseUri => GetEffectiveUri(BaseUriOverride ?? Environment.GetEnvironmentVariable("GOOGLE_APIS_BASE_URI"), "https://admin.googleapis.com/");
        public override string BasePath => "";
        public override IList<string> Features => new string[0];

        public virtual UsersResource Users { get; }

        public class Scope
        {
            public static string AdminDirectoryCustomerReadonly = "https://www.googleapis.com/auth/admin.directory.customer.readonly";
            public static string AdminDirectoryUserReadonly = "https://www.googleapis.com/auth/admin.directory.user.readonly";
        }
    }

    public class UsersResource
    {
        readonly IClientService service;

        public UsersResource(IClientService service)
        {
            this.service = service;
        }

        public virtual GetRequest Get(string userKey)
        {
            return new GetRequest(service, userKey);
        }

        public class GetRequest : ClientServiceRequest<User>
        {
            public GetRequest(IClientService service, string userKey) : base(service)
            {
                UserKey = userKey;
                InitParameters();
            }

            [RequestParameter("userKey", RequestParameterType.Path)]
            public virtual string UserKey { get; private set; }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "admin/directory/v1/users/{userKey}";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("userKey", new Parameter { Name = "userKey", IsRequired = true, ParameterType = "path" });
            }
        }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class User : IDirectResponseSchema
    {
        public virtual string CustomerId { get; set; }
        public virtual string ETag { get; set; }
    }
}
