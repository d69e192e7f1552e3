using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dorririo.VelreNor.FrameWork.SMSUploadService
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[CollectionDataContract(Name = "ArrayOfString", Namespace = "http://tempuri.org/", ItemName = "string")]
	public class ArrayOfString : List<string>
	{
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(WrapperName = "AddSupportRequestPackage", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
	public class AddSupportRequestPackageRequest
	{
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public byte[] data;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)] public string programKey;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 2)] public string customerKey;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 3)] public string supportId;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 4)] public int packageNumber;
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(WrapperName = "AddSupportRequestPackageResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
	public class AddSupportRequestPackageResponse
	{
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public string AddSupportRequestPackageResult;
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(WrapperName = "FinishSupportRequestPackage", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
	public class FinishSupportRequestPackageRequest
	{
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public string programKey;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)] public string customerKey;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 2)] public string supportId;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 3)] public string fileName;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 4)] public int packageCount;
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(WrapperName = "FinishSupportRequestPackageResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
	public class FinishSupportRequestPackageResponse
	{
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public string FinishSupportRequestPackageResult;
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(WrapperName = "SendMailAfterSupportRequest", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
	public class SendMailAfterSupportRequestRequest
	{
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public string customerKey;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)] public string programKey;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 2)] public string supportId;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 3)] public string mailText;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 4)] public string subject;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 5)] public string recipients;
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 6)] public ArrayOfString omitErrorsFrom;
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(WrapperName = "SendMailAfterSupportRequestResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
	public class SendMailAfterSupportRequestResponse
	{
		[MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public string SendMailAfterSupportRequestResult;
	}

	/// <summary>
	/// Client of the support-upload service: each operation returns "OK" or an error text.
	/// </summary>
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public class SMSUploadSoapClient : ClientBase<SMSUploadSoap>, SMSUploadSoap
	{
		public SMSUploadSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		AddSupportRequestPackageResponse SMSUploadSoap.AddSupportRequestPackage(AddSupportRequestPackageRequest request)
		{
			return base.Channel.AddSupportRequestPackage(request);
		}

		public string AddSupportRequestPackage(byte[] data, string programKey, string customerKey, string supportId, int packageNumber)
		{
			AddSupportRequestPackageRequest inValue = new AddSupportRequestPackageRequest { data = data, programKey = programKey, customerKey = customerKey, supportId = supportId, packageNumber = packageNumber };
			return ((SMSUploadSoap)this).AddSupportRequestPackage(inValue).AddSupportRequestPackageResult;
		}

		FinishSupportRequestPackageResponse SMSUploadSoap.FinishSupportRequestPackage(FinishSupportRequestPackageRequest request)
		{
			return base.Channel.FinishSupportRequestPackage(request);
		}

		public string FinishSupportRequestPackage(string programKey, string customerKey, string supportId, string fileName, int packageCount)
		{
			FinishSupportRequestPackageRequest inValue = new FinishSupportRequestPackageRequest { programKey = programKey, customerKey = customerKey, supportId = supportId, fileName = fileName, packageCount = packageCount };
			return ((SMSUploadSoap)this).FinishSupportRequestPackage(inValue).FinishSupportRequestPackageResult;
		}

		SendMailAfterSupportRequestResponse SMSUploadSoap.SendMailAfterSupportRequest(SendMailAfterSupportRequestRequest request)
		{
			return base.Channel.SendMailAfterSupportRequest(request);
		}

		public string SendMailAfterSupportRequest(string customerKey, string programKey, string supportId, string mailText, string subject, string recipients, ArrayOfString omitErrorsFrom)
		{
			SendMailAfterSupportRequestRequest inValue = new SendMailAfterSupportRequestRequest { customerKey = customerKey, programKey = programKey, supportId = supportId, mailText = mailText, subject = subject, recipients = recipients, omitErrorsFrom = omitErrorsFrom };
			return ((SMSUploadSoap)this).SendMailAfterSupportRequest(inValue).SendMailAfterSupportRequestResult;
		}
	}
}
