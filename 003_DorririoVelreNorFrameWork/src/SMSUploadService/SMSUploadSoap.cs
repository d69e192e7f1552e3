using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Dorririo.VelreNor.FrameWork.SMSUploadService
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(ConfigurationName = "SMSUploadService.SMSUploadSoap")]
	public interface SMSUploadSoap
	{
		[OperationContract(Action = "http://tempuri.org/AddSupportRequestPackage", ReplyAction = "*")]
		AddSupportRequestPackageResponse AddSupportRequestPackage(AddSupportRequestPackageRequest request);

		[OperationContract(Action = "http://tempuri.org/FinishSupportRequestPackage", ReplyAction = "*")]
		FinishSupportRequestPackageResponse FinishSupportRequestPackage(FinishSupportRequestPackageRequest request);

		[OperationContract(Action = "http://tempuri.org/SendMailAfterSupportRequest", ReplyAction = "*")]
		SendMailAfterSupportRequestResponse SendMailAfterSupportRequest(SendMailAfterSupportRequestRequest request);
	}
}
