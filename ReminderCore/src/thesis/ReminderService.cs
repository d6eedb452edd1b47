/*
 * Describes the server's SOAP assistant service to the .NET web-services client so that each
 * public method becomes one document/literal call. Every method hands its single request object to
 * Call, which runs SoapHttpClientProtocol.Invoke by method name. The framework then writes the
 * argument as the body element named by its XmlElement attribute in the urn:assistant namespace,
 * and reads the reply element named by the return attribute. The types after the class are the
 * shapes of those elements: the named ones are reused inside messages, and the anonymous ones are
 * whole request or response bodies. The proxy keeps no state of its own beyond the inherited Url,
 * credentials, proxy and timeout.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ReminderCore.thesis
{
    /// <summary>
    /// Web-reference proxy of the server's assistant service (document/literal, bare messages:
    /// each call sends one request element and receives one response element).
    /// </summary>
    [WebServiceBinding(Name = "ReminderServiceSoap", Namespace = ReminderService.NS)]
    [DesignerCategory("code")]
    public class ReminderService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Namespace of every message element and every type below. A reply element in another
        /// namespace is not matched by the deserializer, so this value must agree with the
        /// server's.
        /// </summary>
        public const string NS = "urn:assistant";

        public ReminderService()
        {
            // The default address comes from the application settings. Callers can assign Url
            // afterwards, because Invoke reads it on each call.
            this.Url = global::ReminderCore.Properties.Settings.Default.ReminderCore_localhost_ReminderService;
        }

        /// <summary>
        /// Invoke looks up the method's SOAP metadata by name, so name must equal the calling C#
        /// method's name exactly. Invoke returns the results with the return value first, and [0]
        /// is that value. Server faults arise as SoapException and transport errors as
        /// WebException, both thrown out of the calling method; a reply of another type fails in
        /// the caller's cast.
        /// </summary>
        object Call(string name, object request)
        {
            return this.Invoke(name, new object[] { request })[0];
        }

        /// <summary>
        /// An empty SOAPAction is sent with every call. Bare style makes the parameter itself the
        /// body element, here EchoRequest holding the text, and the result is the text of
        /// EchoResponse.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("EchoResponse", Namespace = NS)]
        public string Echo([XmlElement("EchoRequest", Namespace = NS)] string text)
        {
            return (string)Call("Echo", text);
        }

        /// <summary>
        /// The request element GetAuthTypeRequest carries a value of the same enum as the reply,
        /// written by its member name, for example STD.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetAuthTypeResponse", Namespace = NS)]
        public GetAuthTypeResponse GetAuthType([XmlElement("GetAuthTypeRequest", Namespace = NS)] GetAuthTypeResponse type)
        {
            return (GetAuthTypeResponse)Call("GetAuthType", type);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetCryptTypeResponse", Namespace = NS)]
        public GetCryptTypeResponse GetCryptType([XmlElement("GetCryptTypeRequest", Namespace = NS)] GetCryptTypeResponse type)
        {
            return (GetCryptTypeResponse)Call("GetCryptType", type);
        }

        /// <summary>
        /// Where XmlElement names no element, the parameter's own name becomes the element name.
        /// Renaming the parameter LoginRequest would therefore change the message sent to the
        /// server.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("LoginResponse", Namespace = NS)]
        public string Login([XmlElement(Namespace = NS)] LoginRequest LoginRequest)
        {
            return (string)Call("Login", LoginRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("LogoutResponse", Namespace = NS)]
        public string Logout([XmlElement(Namespace = NS)] LogoutRequest LogoutRequest)
        {
            return (string)Call("Logout", LogoutRequest);
        }

        /// <summary>
        /// As with the other string replies, this is the text of the response element returned
        /// unparsed; converting it to a flag or number is left to the caller.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("IsPermittedEntityResponse", Namespace = NS)]
        public string IsPermittedEntity([XmlElement(Namespace = NS)] IsPermittedEntityRequest IsPermittedEntityRequest)
        {
            return (string)Call("IsPermittedEntity", IsPermittedEntityRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("IsCreateNewAttachmentFromAttachmentEnabledResponse", Namespace = NS)]
        public string IsCreateNewAttachmentFromAttachmentEnabled([XmlElement(Namespace = NS)] IsCreateNewAttachmentFromAttachmentEnabledRequest IsCreateNewAttachmentFromAttachmentEnabledRequest)
        {
            return (string)Call("IsCreateNewAttachmentFromAttachmentEnabled", IsCreateNewAttachmentFromAttachmentEnabledRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("IsUserCanSelectMainAttachmentsResponse", Namespace = NS)]
        public string IsUserCanSelectMainAttachments([XmlElement(Namespace = NS)] IsUserCanSelectMainAttachmentsRequest IsUserCanSelectMainAttachmentsRequest)
        {
            return (string)Call("IsUserCanSelectMainAttachments", IsUserCanSelectMainAttachmentsRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetAttachmentNameResponse", Namespace = NS)]
        public GetAttachmentNameResponse GetAttachmentName([XmlElement(Namespace = NS)] GetAttachmentNameRequest GetAttachmentNameRequest)
        {
            return (GetAttachmentNameResponse)Call("GetAttachmentName", GetAttachmentNameRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ValidationAttachActionResponse", Namespace = NS)]
        public string ValidationAttachAction([XmlElement(Namespace = NS)] ValidationAttachActionRequest ValidationAttachActionRequest)
        {
            return (string)Call("ValidationAttachAction", ValidationAttachActionRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetInfoResponse", Namespace = NS)]
        public GetInfoResponse GetInfo([XmlElement(Namespace = NS)] GetInfoRequest GetInfoRequest)
        {
            return (GetInfoResponse)Call("GetInfo", GetInfoRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateEntityResponse", Namespace = NS)]
        public CreateEntityResponse CreateEntity([XmlElement(Namespace = NS)] CreateEntityRequest CreateEntityRequest)
        {
            return (CreateEntityResponse)Call("CreateEntity", CreateEntityRequest);
        }

        /// <summary>
        /// XmlArray makes LoadEntityResponse a wrapper element, and each entity child becomes one
        /// entityType in the returned array.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlArray("LoadEntityResponse", Namespace = NS)]
        [return: XmlArrayItem("entity", IsNullable = false)]
        public entityType[] LoadEntity([XmlElement(Namespace = NS)] LoadEntityRequest LoadEntityRequest)
        {
            return (entityType[])Call("LoadEntity", LoadEntityRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlArray("LoadListEntitiesResponse", Namespace = NS)]
        [return: XmlArrayItem("entity", IsNullable = false)]
        public entityType[] LoadListEntities([XmlElement(Namespace = NS)] LoadListEntitiesRequest LoadListEntitiesRequest)
        {
            return (entityType[])Call("LoadListEntities", LoadListEntitiesRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("SaveEntityResponse", Namespace = NS)]
        public SaveEntityResponse SaveEntity([XmlElement(Namespace = NS)] SaveEntityRequest SaveEntityRequest)
        {
            return (SaveEntityResponse)Call("SaveEntity", SaveEntityRequest);
        }

        /// <summary>
        /// Like Echo and GetMaxFileSize, the request is a bare string element. The name node exists
        /// only in C#, because XmlElement names the element GetPublicKeyRequest.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetPublicKeyResponse", Namespace = NS)]
        public string GetPublicKey([XmlElement("GetPublicKeyRequest", Namespace = NS)] string node)
        {
            return (string)Call("GetPublicKey", node);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetBarcodeResponse", Namespace = NS)]
        public GetBarcodeResponse GetBarcode([XmlElement(Namespace = NS)] GetBarcodeRequest GetBarcodeRequest)
        {
            return (GetBarcodeResponse)Call("GetBarcode", GetBarcodeRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("IsTaskFinishedResponse", Namespace = NS)]
        public IsTaskFinishedResponse IsTaskFinished([XmlElement(Namespace = NS)] IsTaskFinishedRequest IsTaskFinishedRequest)
        {
            return (IsTaskFinishedResponse)Call("IsTaskFinished", IsTaskFinishedRequest);
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetMaxFileSizeResponse", Namespace = NS)]
        public string GetMaxFileSize([XmlElement("GetMaxFileSizeRequest", Namespace = NS)] string node)
        {
            return (string)Call("GetMaxFileSize", node);
        }

        /// <summary>
        /// Each cardType child of the wrapper becomes one allowCardType holding a name and the
        /// allowCreate flag; the element name differs from the C# class it fills.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlArray("GetAllowCardTypesResponse", Namespace = NS)]
        [return: XmlArrayItem("cardType", IsNullable = false)]
        public allowCardType[] GetAllowCardTypes([XmlElement(Namespace = NS)] GetAllowCardTypesRequest GetAllowCardTypesRequest)
        {
            return (allowCardType[])Call("GetAllowCardTypes", GetAllowCardTypesRequest);
        }
    }

    /// <summary>
    /// Enum members are written and read by name. A reply value not named here makes
    /// deserialization throw InvalidOperationException, which reaches the caller of the proxy
    /// method.
    /// </summary>
    [XmlType(Namespace = ReminderService.NS)]
    public enum GetAuthTypeResponse { AD, STD }

    [XmlType(Namespace = ReminderService.NS)]
    public enum GetCryptTypeResponse { MD5, SHA }

    /// <summary>
    /// Every part of a field, including its value and type, travels as a plain string.
    /// </summary>
    [XmlType(Namespace = ReminderService.NS)]
    public class fieldType
    {
        public string name;
        public string value;
        public string type;
    }

    /// <summary>
    /// A field given by name only, as used in the load requests' fields lists.
    /// </summary>
    [XmlType(Namespace = ReminderService.NS)]
    public class simpleFieldType
    {
        public string name;
    }

    /// <summary>
    /// One entity with its id and url. fields is written as a fields wrapper with one field element
    /// per item.
    /// </summary>
    [XmlType(Namespace = ReminderService.NS)]
    public class entityType
    {
        public string id;
        public string url;
        [XmlArrayItem("field", IsNullable = false)]
        public fieldType[] fields;
    }

    [XmlType(Namespace = ReminderService.NS)]
    public class allowCardType
    {
        public string name;
        public bool allowCreate;
    }

    [XmlType(Namespace = ReminderService.NS)]
    public class cardType
    {
        public string id;
        public string description;
        public string url;
    }

    [XmlType(Namespace = ReminderService.NS)]
    public class userType
    {
        public string name;
        public string login;
    }

    /// <summary>
    /// date is read as xs:dateTime. card and user are nested elements; an absent one leaves its
    /// member null.
    /// </summary>
    [XmlType(Namespace = ReminderService.NS)]
    public class notificationType
    {
        public string id;
        public DateTime date;
        public string description;
        public cardType card;
        public userType user;
    }

    /// <summary>
    /// AnonymousType marks the anonymous schema type of a whole message body. The element's name
    /// comes from the parameter of the proxy method, not from this class.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class LoginRequest
    {
        public string login;
        public string password;
        public string locale;
        public string address;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class LogoutRequest
    {
        public string sessionId;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class IsPermittedEntityRequest
    {
        public string sessionId;
        public string target;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class IsCreateNewAttachmentFromAttachmentEnabledRequest
    {
        public string sessionId;
        public string entityId;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class IsUserCanSelectMainAttachmentsRequest
    {
        public string sessionId;
        public string entityId;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class GetAttachmentNameRequest
    {
        public string sessionId;
        public string attachmentId;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class GetAttachmentNameResponse
    {
        public string attachmentName;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class ValidationAttachActionRequest
    {
        public string sessionId;
        public string attachId;
        public string cardId;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class GetInfoRequest
    {
        public string sessionId;
    }

    /// <summary>
    /// A user's login and name together with the notifications wrapper. That wrapper holds one
    /// notification element per array item.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class GetInfoResponse
    {
        public string login;
        public string name;
        [XmlArrayItem("notification", IsNullable = false)]
        public notificationType[] notifications;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class CreateEntityRequest
    {
        public string sessionId;
        public string entityName;
        [XmlArrayItem("field", IsNullable = false)]
        public fieldType[] fields;
    }

    /// <summary>
    /// Same shape as SaveEntityResponse: the entity's id and url as returned by the server.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class CreateEntityResponse
    {
        public string entityId;
        public string url;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class LoadEntityRequest
    {
        public string sessionId;
        public string entityName;
        public string entityId;
        [XmlArrayItem("field", IsNullable = false)]
        public simpleFieldType[] fields;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class LoadListEntitiesRequest
    {
        public string sessionId;
        public string entityName;
        [XmlArrayItem("field", IsNullable = false)]
        public simpleFieldType[] fields;
        [XmlArrayItem("param", IsNullable = false)]
        public fieldType[] @params;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class SaveEntityRequest
    {
        public string sessionId;
        public string entityName;
        public string entityId;
        [XmlArrayItem("field", IsNullable = false)]
        public fieldType[] fields;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class SaveEntityResponse
    {
        public string entityId;
        public string url;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class GetBarcodeRequest
    {
        public string sessionId;
        public string entityName;
        public string entityId;
        public string cardId;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class GetBarcodeResponse
    {
        /// <summary>
        /// base64Binary makes the element's text Base64, which is decoded into the raw bytes held
        /// here.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] barcode;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class IsTaskFinishedRequest
    {
        public string sessionId;
        public string entityName;
        public string fileId;
        public string cardId;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class IsTaskFinishedResponse
    {
        /// <summary>
        /// Read as xs:boolean, so the element may hold true, false, 1 or 0.
        /// </summary>
        public bool isFinished;
    }

    [XmlType(AnonymousType = true, Namespace = ReminderService.NS)]
    public class GetAllowCardTypesRequest
    {
        public string sessionId;
    }
}
