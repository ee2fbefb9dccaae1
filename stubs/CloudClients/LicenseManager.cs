/*
 * Replacement for the AWSSDK.LicenseManager package, which no registry here serves: the client call
 * and the model members that MSOLcsharp reads, nothing more. The call runs through AWSSDK.Core's own
 * pipeline (the key and secret as credentials, the region from AWS_REGION, the endpoint from
 * AWS_ENDPOINT_URL, SigV4 signing, retries, errors) and speaks the service's JSON 1.1 protocol, so it
 * works against the real service as well as against stubs/CloudStandIn.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Amazon.Runtime;
using Amazon.Runtime.Credentials.Internal;
using Amazon.Runtime.Endpoints;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Auth;
using Amazon.Runtime.Internal.Transform;
using Amazon.Runtime.Internal.Util;
using Amazon.LicenseManager.Model;

namespace Amazon.LicenseManager
{
    public class AmazonLicenseManagerConfig : ClientConfig
    {
        public AmazonLicenseManagerConfig()
            : base(new DefaultConfigurationProvider(new[] { new DefaultConfiguration { Name = DefaultConfigurationMode.Standard, RetryMode = RequestRetryMode.Standard } }))
        {
            ServiceId = "License Manager";
            AuthenticationServiceName = "license-manager";
        }

        public override string RegionEndpointServiceName => "license-manager";
        public override string ServiceVersion => "2018-08-01";
        public override string UserAgent => "aws-sdk-dotnet-licensemanager-replacement";

        public override Endpoint DetermineServiceOperationEndpoint(ServiceOperationEndpointParameters parameters)
        {
            return new Endpoint(ServiceURL ?? "https://license-manager." + (parameters.AlternateEndpoint ?? RegionEndpoint).SystemName + ".amazonaws.com");
        }
    }

    public class AmazonLicenseManagerClient : AmazonServiceClient
    {
        public AmazonLicenseManagerClient(string awsAccessKeyId, string awsSecretAccessKey)
            : base(awsAccessKeyId, awsSecretAccessKey, new AmazonLicenseManagerConfig())
        {
        }

        public virtual ListLicenseConfigurationsResponse ListLicenseConfigurations(ListLicenseConfigurationsRequest request)
        {
            var options = new InvokeOptions
            {
                RequestMarshaller = new JsonCallMarshaller("ListLicenseConfigurations"),
                ResponseUnmarshaller = new JsonCallUnmarshaller<ListLicenseConfigurationsResponse>()
            };
            return Invoke<ListLicenseConfigurationsResponse>(request, options);
        }

        protected override void CustomizeRuntimePipeline(RuntimePipeline pipeline)
        {
            pipeline.AddHandlerAfter<EndpointResolver>(new SigV4AuthResolver());
        }
    }

    /// <summary>The service signs every call with SigV4.</summary>
    class SigV4AuthResolver : BaseAuthResolverHandler
    {
        protected override List<IAuthSchemeOption> ResolveAuthOptions(IExecutionContext executionContext)
        {
            return AuthSchemeOption.DEFAULT_SIGV4;
        }
    }

    /// <summary>Writes a call as the service's JSON 1.1 POST with its X-Amz-Target header; the request's set members are the body.</summary>
    class JsonCallMarshaller : IMarshaller<IRequest, AmazonWebServiceRequest>
    {
        readonly string operation;

        public JsonCallMarshaller(string operation)
        {
            this.operation = operation;
        }

        public IRequest Marshall(AmazonWebServiceRequest input)
        {
            IRequest request = new DefaultRequest(input, "LicenseManager");
            request.HttpMethod = "POST";
            request.ResourcePath = "/";
            request.Headers["X-Amz-Target"] = "AWSLicenseManager." + operation;
            request.Headers["Content-Type"] = "application/x-amz-json-1.1";
            request.Content = JsonSerializer.SerializeToUtf8Bytes(input, input.GetType(), new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
            return request;
        }
    }

    /// <summary>Reads the service's JSON answer into T, and its error body into the exception.</summary>
    class JsonCallUnmarshaller<T> : JsonResponseUnmarshaller where T : AmazonWebServiceResponse
    {
        public override AmazonWebServiceResponse Unmarshall(JsonUnmarshallerContext context)
        {
            return JsonSerializer.Deserialize<T>(context.Stream);
        }

        public override AmazonServiceException UnmarshallException(JsonUnmarshallerContext context, System.Exception innerException, HttpStatusCode statusCode)
        {
            var reader = new StreamingUtf8JsonReader(context.Stream);
            var error = JsonErrorResponseUnmarshaller.GetInstance().Unmarshall(context, ref reader);
            return new AmazonServiceException(error.Message, innerException, error.Type, error.Code, error.RequestId, statusCode);
        }
    }
}

namespace Amazon.LicenseManager.Model
{
    /// <summary>
    /// The SDK's request also has Filters, LicenseConfigurationArns and MaxResults; this stub
    /// carries only NextToken, so nothing else can be sent.
    /// </summary>
    public class ListLicenseConfigurationsRequest : AmazonWebServiceRequest
    {
        public string NextToken { get; set; }
    }

    public class ListLicenseConfigurationsResponse : AmazonWebServiceResponse
    {
        public List<LicenseConfiguration> LicenseConfigurations { get; set; } = new List<LicenseConfiguration>();
        public string NextToken { get; set; }
    }

    /// <summary>
    /// The SDK's LicenseConfiguration has many more members, such as LicenseConfigurationArn and
    /// LicenseCountingType; here any other fields in the answer are skipped when it is read.
    /// </summary>
    public class LicenseConfiguration
    {
        public string Name { get; set; }
        public long? LicenseCount { get; set; }
        public long? ConsumedLicenses { get; set; }
        public List<ProductInformation> ProductInformationList { get; set; } = new List<ProductInformation>();
    }

    public class ProductInformation
    {
        public string ResourceType { get; set; }
        public List<ProductInformationFilter> ProductInformationFilterList { get; set; } = new List<ProductInformationFilter>();
    }

    public class ProductInformationFilter
    {
        public string ProductInformationFilterName { get; set; }
        public List<string> ProductInformationFilterValue { get; set; } = new List<string>();
        public string ProductInformationFilterComparator { get; set; }
    }
}
