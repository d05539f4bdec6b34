/*
 * Declares the handling of an external identification data object. It has a settable current
 * object, creates one with or without type-version usage data, reads its type usage map, and adds
 * or removes type versions keyed by Guid.
 */
using System;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal interface IExternalSystemObjectHandler
    {
        ICoreObject ExternalIdentificationData { get; set; }

        CoreMap GetTypeUsageMap(ICoreObject externalIdentificationData, bool createLibraryTypeVersionUsageData);

        ICoreObject CreateExternalIdentifcationData(bool createLibraryTypeVersionUsageDataObject);

        void RemoveLibraryTypeVersionUsageData();

        void AddTypeVersion(Guid guid, object externalSystemId);

        void RemoveTypeVersion(Guid guid);
    }
}
