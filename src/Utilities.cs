using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    using DeviceObject;
    using ApplicationObject;
    using PlcLogicObject;

	///<summary>Contains some helper functions.</summary>
	internal class Utilities 
	{
        #region "project stuff"

        //-------------------------
        //project handling functions
        //--------------------------

        #region " opening of projects "

        /// <summary>
        /// Opens another project in the current engine, checks for valid projectName and should the project not exist 
        /// shows a message box that contains this information in read mode
        /// </summary>
        /// <param name="stOtherProjectPath">The otherProjectPath (fully qualified)</param>
        /// <returns>The opened project (may be null)</returns>
        internal static IProject OpenProjectWithCheck(String stOtherProjectPath)
        {
            // Only a non-empty path that exists is opened; otherwise the user gets an error box
            // and the caller gets null, so every caller must check the result.
            if (!String.IsNullOrEmpty(stOtherProjectPath)
                && AuthFile.Exists(stOtherProjectPath))
            {
                // The other project is opened read-only, so it can be inspected but not changed
                // through this handle.
                return APEnvironment.Engine.Projects.OpenProject(stOtherProjectPath, ProjectAttributes.ReadOnly);
            }
            else
            {
                String stMessage;
                // The path is put into the message even when it is null or empty; string.Format
                // renders a null argument as an empty string.
                stMessage = string.Format(Strings.ProjectFileNotFoundError, stOtherProjectPath);
                APEnvironment.MessageService.Error(stMessage, "ProjectFileNotFoundError");
                return null;
            }
        }

        #endregion

        #endregion

        #region "variable and address info stuff"

        //-------------------------
        //variable and address info
        //--------------------------

        #region " variable and address"
      
        /// <summary>
        /// returns the attribute pair based on the var and sign objects
        /// </summary>
        /// <param name="sign">The signature object</param>
        /// <param name="var">The variable object</param>
        /// <param name="scope">The scope obje ct</param>
        /// <returns>The address info or null</returns>
        internal static IAddressInfo GetAddressInfoFromVariableOrSignature(ISignature sign, IVariable var, IScope scope)
        {
            // A null variable always yields null. The signature is only used on the property path,
            // so it must be non-null for properties.
            if (var != null)
            {
                // Properties have no plain data location. Their address comes either from a memory
                // variable or from the locations of their accessor functions.
                if (var.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                {
                    // -1 marks an area or offset that was not found. Task and cyclic offsets are
                    // never set here and always stay -1.
                    Int32 nArea = -1;
                    Int32 nOffsetGet = -1;
                    Int32 nOffsetSet = -1;
                    Int32 nOffsetTask = -1;
                    Int32 nOffsetCyclic = -1;
                    // Properties monitored by "call" (in any letter case) skip the memory lookup.
                    // A missing attribute does not equal "call", so such properties still try the
                    // lookup.
                    if (!String.Equals(var.GetAttributeValue(CompileAttributes.ATTRIBUTE_MONITORING), "call", StringComparison.OrdinalIgnoreCase))
                    {
                        // In ElreVia 3.5.SP4-Patch1 a deviating implementation of properties with memory has been made. This is
                        // now corrected again and the memory is again allocated within the applicatio-variable's address area.
                        // If a property has a memory, then the memory variable now has exactly the same name as the property (and no longer
                        // the name suffixed with __MEMORY. As a memory must always be a global variable, it is in the applications's
                        // address area. Thus, the static memory can be found by iterating throug the application's variables:
                        IVariable varMemory = null;
                        foreach (IVariable varCandidate in sign.All)
                        {
                            // The match is on OrgName, exact and case-sensitive, and the first
                            // match wins.
                            if (varCandidate.OrgName.Equals(var.OrgName))
                            {
                                varMemory = varCandidate;
                                break;
                            }
                        }
                        if (varMemory != null)
                        {
                            // The size comes from the memory variable's own type, which must be an
                            // ICompiledType for this cast.
                            Int32 nMemorySize = ((ICompiledType)varMemory.Type).Size(scope);
                            return new AbsoluteAddressInfo((Int32)varMemory.DataLocation.Area, varMemory.DataLocation.Offset, varMemory.DataLocation.BitNr, nMemorySize);
                        }
                    }
                    // Without memory, the accessors are found by name, for example property Speed
                    // looks for sub-signatures __GETSpeed and __SETSpeed. These names are built
                    // from Name, not OrgName.
                    foreach (ISignature s in sign.SubSignatures)
                    {
                        if (s.Name.Equals("__GET" + var.Name))
                        {
                            IDataLocation dataLocation = s.FPDataLocation;
                            if (dataLocation != null)
                            {
                                nOffsetGet = dataLocation.Offset;
                                // If both accessors have a location, the area of the one met later
                                // in SubSignatures is kept.
                                nArea = dataLocation.Area;
                            }
                        }
                        else if (s.Name.Equals("__SET" + var.Name))
                        {
                            IDataLocation dataLocation = s.FPDataLocation;
                            if (dataLocation != null)
                            {
                                nOffsetSet = dataLocation.Offset;
                                nArea = dataLocation.Area;
                            }
                        }
                    }
                    // A property whose type is not an ICompiledType yields null, even when
                    // accessors were found.
                    if ((var.Type is ICompiledType))
                    {
                        Int32 nSize = ((ICompiledType)var.Type).Size(scope);
                        // A property without __SET is returned with nOffsetSet -1; one without
                        // either accessor also has area -1.
                        return new PropertyAddressInfo(nArea, nOffsetGet, nOffsetSet, nOffsetTask, nOffsetCyclic, nSize);
                    }
                }
                else
                {
                    // Plain variables need both a data location and a compiled type; otherwise the
                    // method yields null.
                    if (var.DataLocation != null && var.Type is ICompiledType)
                    {
                        int nSize = ((ICompiledType)var.Type).Size(scope);
                        return new AbsoluteAddressInfo((int)var.DataLocation.Area, var.DataLocation.Offset, var.DataLocation.BitNr, nSize);
                    }
                }
            }
            return null;
        }


        #endregion
        #endregion

        #region "finding related objects by GUIDs"
        
        //-------------------------
        //finding object
        //--------------------------

        #region " parents "

        /// <summary>
        /// returns the device object storing the application
        /// </summary>
        /// <param name="nProjectHandle">The project of the application</param>
        /// <param name="guidObject">The GUID of tthe application</param>
        /// <returns>The device metaobject or null</returns>
        public static IMetaObjectStub GetOwningDevice(int nProjectHandle, Guid guidObject)
        {
            return FindOwningObject(nProjectHandle, guidObject, typeof(IDeviceObject));
        }

        /// <summary>
        /// returns the application object storing the provider
        /// </summary>
        /// <param name="nProjectHandle">The handle of the project storing the provider</param>
        /// <param name="guidObject">The GUID of the provider</param>
        /// <returns>The application objects metaobject or null</returns>
        internal static IMetaObjectStub GetOwningApplication(int nProjectHandle, Guid  guidObject)
        {
            return FindOwningObject(nProjectHandle, guidObject, typeof(IApplicationObject));
        }

        /// <summary>
        /// Walks up from the child, never testing the child itself. Returns the nearest ancestor
        /// whose type can be assigned to typeToFind, or null once the root is passed.
        /// </summary>
        static private IMetaObjectStub FindOwningObject(int nProjectHandle, Guid guidObjectChild, System.Type typeToFind)
        {
            IMetaObjectStub mosObject = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObjectChild);
            IMetaObjectStub mosRet = null;
            // A parent of Guid.Empty marks the root of the object tree.
            while (mosObject.ParentObjectGuid != Guid.Empty)
            {
                mosObject = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, mosObject.ParentObjectGuid);
                // IsAssignableFrom lets objects whose type derives from or implements typeToFind
                // match too.
                if (typeToFind.IsAssignableFrom(mosObject.ObjectType))
                {
                    mosRet = mosObject;
                    break;
                }
            }
            return mosRet;
        }  

        #endregion

        #region " communication settings "

        /// <summary>
        /// returns the communication settings of a device
        /// </summary>
        /// <param name="mosDev">The device object storing the communication settings</param>
        /// <returns>The communication settings</returns>
        static private ICommunicationSettings GetDeviceCommSettings(IMetaObjectStub mosDev)
        {
            // Throws on null rather than returning null, so the public wrappers that call this
            // also throw for a null device.
            if (mosDev == null)
            {
                throw new ArgumentNullException("mosDev");
            }
            return ((IDeviceObject)APEnvironment.ObjectMgr.GetObjectToRead(mosDev.ProjectHandle, mosDev.ObjectGuid).Object).CommunicationSettings;
        }

        /// <summary>
        /// returns the communication address of a device
        /// or an empty string if the device has no address
        /// </summary>
        /// <param name="mosDev">The device object storing the communication settings</param>
        /// <returns>The communication address</returns>
        public static string GetDeviceCommAddress(IMetaObjectStub mosDev)
        {
            ICommunicationSettings settings = GetDeviceCommSettings(mosDev);
            // A device without an address gives String.Empty, never null.
            if (settings.Address != null)
            {
                return settings.Address.ToString();
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// returns the scan informations of the communication settings if present
        /// </summary>
        /// <param name="mosDev">The device object storing the communication settings</param>
        /// <returns>The scan information</returns>
        internal static OurScanInfo GetDeviceCommScanInfo(IMetaObjectStub mosDev)
        {
            // Settings that do not implement ICommunicationSettings5 carry no scan data and give
            // null.
            ICommunicationSettings5 settings = GetDeviceCommSettings(mosDev) as ICommunicationSettings5;
            if (settings != null)
            {
                // Full scan information takes precedence. With only a name, the wrapper holds just
                // the device name and every Target value stays invalid.
                if (settings.ScanInformation != null)
                {
                    return new OurScanInfo(settings.ScanInformation);
                }
                else if (settings.Name != null)
                {
                    return new OurScanInfo(settings.Name);
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the CommunicationObject with 
        ///
        ///NetworkScanTargetId
        ///NetworkScanTargetType
        ///NetworkScanTargetVersion
        ///NetworkScanNodeName
        /// 
        /// </summary>
        /// <param name="mosDev">The device object storing the communication settings</param>
        /// <param name="communication">The communication object</param>
        public static void GetDeviceCommunicationSettings(IMetaObjectStub mosDev, CommunicationObject communication)
        {
            if (mosDev == null)
            {
                throw new ArgumentNullException("mosDev");
            }
            IDeviceObject device = (IDeviceObject)APEnvironment.ObjectMgr.GetObjectToRead(mosDev.ProjectHandle, mosDev.ObjectGuid).Object;

            // First fill the values from the device description. The version may be replaced below
            // by the gateway cache.
            communication.NetworkScanTargetId = device.DeviceIdentification.Id;
            communication.NetworkScanTargetVersion = device.DeviceIdentification.Version;
            communication.NetworkScanTargetType = device.DeviceIdentification.Type;
            communication.NetworkScanTargetVersion = device.DeviceIdentification.Version;

            // Without a known gateway, the version stays as the device description has it and the
            // node name is not touched.
            IGateway gateway = APEnvironment.OnlineMgr.GetGateway(device.CommunicationSettings.Gateway);
            if (gateway != null)
            {
                // we have an address. try to get node name from cached devices
                foreach (ITargetDescription cachedDevice in gateway.GetCachedDevices())
                {
                    // Every cached device with the same address overwrites the values, so the last
                    // match in the cache wins.
                    if (cachedDevice.Address.Equals(device.CommunicationSettings.Address))
                    {
                        // transform to version string
                        Int64 version = cachedDevice.Ident.Version;
                        communication.NetworkScanTargetVersion = string.Format("{0}.{1}.{2}.{3}", (version >> 24) & 0xFF, (version >> 16) & 0xFF, (version >> 8) & 0xFF, (version) & 0xFF);
                        communication.NetworkScanNodeName = cachedDevice.Name;
                    }
                }
            }
        }

        #endregion

        #region " enumerations "

        /// <summary>
        /// returns all objects of type PLCLogicObject
        /// </summary>
        /// <param name="nProjectHandle">the project handle</param>
        /// <param name="ownDeviceGuid">the guid of the object requesting this function</param>
        /// <param name="bWithoutOwnObjectGuid">if true, the object with guid ownDeviceGuid is suppressed</param>
        /// <returns>List of IMetaObjectStub</returns>
        public static IEnumerable<IMetaObjectStub> GetAllPlcLogicDevices(int nProjectHandle, Guid ownDeviceGuid, bool bWithoutOwnObjectGuid)
        {
            List<IMetaObjectStub> allDevices = new List<IMetaObjectStub>();
            // A negative project handle yields an empty list.
            if (nProjectHandle >= 0)
            {
                Guid[] allGuid = APEnvironment.ObjectMgr.GetAllObjects(nProjectHandle);
                foreach (Guid actGuid in allGuid)
                {
                    IMetaObjectStub mosObj = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, actGuid);
                    // For each plc logic object, its nearest visible device ancestor counts as its
                    // device. A device is added once per plc logic object below it.
                    if (typeof(IPlcLogicObject).IsAssignableFrom(mosObj.ObjectType))
                    {
                        IMetaObjectStub mosDeviceFound = null;
                        while (mosObj.ParentObjectGuid != Guid.Empty)
                        {
                            mosObj = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, mosObj.ParentObjectGuid);
                            // Hidden device types and devices hidden by any adorner are passed
                            // over, and the search goes on upward. With no adorners registered, a
                            // device counts as visible.
                            if (typeof(IDeviceObject).IsAssignableFrom(mosObj.ObjectType)
                                && !typeof(IHiddenObject).IsAssignableFrom(mosObj.ObjectType))
                            {
                                if (!APEnvironment.HiddenObjectAdorners.Any(hoa => hoa.ShouldBeHidden(mosObj)))
                                {
                                    mosDeviceFound = mosObj;
                                    break;
                                }
                            }
                        }
                        if (mosDeviceFound != null)
                        {
                            // When bWithoutOwnObjectGuid is set, the caller's own device is left
                            // out of the list.
                            if (!bWithoutOwnObjectGuid || mosDeviceFound.ObjectGuid != ownDeviceGuid)
                            {
                                allDevices.Add(mosDeviceFound);
                            }
                        }
                    }
                }
            }
            // order the list of plc logic objects by the name of the plc logic
            // this should only influence the order in the presented list, but should
            // not have any effect on doing code compares on project level.
            allDevices.Sort(CompareMOSByName);
            return allDevices;
        }

        /// <summary>
        /// returns all sub objects of Application-type for a given GUID of an application Manager
        /// </summary>
        /// <param name="nProjectHandle">the project handle</param>
        /// <param name="gdParent">the application manager guid</param>
        /// <returns>List with MetaObjectStubs</returns>
        public static IEnumerable<IMetaObjectStub> GetSubApplications(int nProjectHandle, Guid gdParent)
        {
            List<IMetaObjectStub> allApplications = new List<IMetaObjectStub>();
            IMetaObjectStub mosApplManager = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdParent);
            // Only direct children are checked; applications nested further down are not
            // collected.
            foreach (Guid guidSubObject in mosApplManager.SubObjectGuids)
            {
                IMetaObjectStub mosSubObject = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidSubObject);
                if (typeof(IApplicationObject).IsAssignableFrom(mosSubObject.ObjectType))
                {
                    allApplications.Add(mosSubObject);
                }
            }
            // order the list of sub-applications by the name of the sub-application
            // this should only influence the order in the presented list, but should
            // not have any effect on compilation.
            allApplications.Sort(CompareMOSByName);

            return allApplications; 
        }

        /// <summary>
        /// Returns a negative value if mos1 should be sorted before mos2; a positive value when mos2 should be sorted before mos1
        /// And zero if they are equal.
        /// </summary>
        /// null values are considered to be lesser than non-null values.
        private static int CompareMOSByName(IMetaObjectStub mos1, IMetaObjectStub mos2)
        {
            // Null stubs sort before non-null ones. Two nulls compare equal.
            if(mos1 == null && mos2 == null)
				return 0;
            if (mos1 == null && mos2 != null)
                return -1;
            if (mos1 != null && mos2 == null)
                return 1;

            // string.CompareTo uses the current culture, so the order can differ between UI
            // cultures.
            return mos1.Name.CompareTo(mos2.Name);
        }

        #endregion


        #endregion

        #region "type info"
            
        /// <summary>
        /// returns true, if it is a "basic" type; false otherwise
        /// </summary>
        /// <param name="tc">the type class of the object to check</param>
        /// <returns>true if it is a basic type (no derived, struct or open data types)</returns>
        public static bool IsBaseType(TypeClass tc)
        {
            // Any type class not listed here, including ENUM's neighbours that are not named,
            // returns false.
            if (tc == TypeClass.BOOL || tc == TypeClass.BIT || tc == TypeClass.SINT || tc == TypeClass.USINT ||
                tc == TypeClass.BYTE || tc == TypeClass.INT || tc == TypeClass.UINT ||
                tc == TypeClass.WORD || tc == TypeClass.DINT || tc == TypeClass.UDINT ||
                tc == TypeClass.DWORD || tc == TypeClass.LINT || tc == TypeClass.ULINT ||
                tc == TypeClass.LWORD || tc == TypeClass.REAL || tc == TypeClass.LREAL ||
                tc == TypeClass.TIME || tc == TypeClass.LTIME ||
                // handle string types.
                // strings are otherwise of type array of char...
                tc == TypeClass.STRING || tc == TypeClass.WSTRING ||
                // dates are string variants
                tc == TypeClass.DATE || tc == TypeClass.DATE_AND_TIME ||
                tc == TypeClass.TIME_OF_DAY || tc == TypeClass.ENUM)
                return true;
            return false;
            
        }

        #endregion

        #region "version specific visibility of properties on DataObjectList"

        /// <summary>
        /// Checks if the version in the archive info is less than the given version number.
        /// </summary>
        /// <param name="info">Archive version info for getting the version of the committed object.</param>
        /// <param name="obj">obj object that is to be checked.</param>
        /// <param name="compareVersion">Version number to be compared to.</param>
        /// <returns></returns>
        public static bool CheckObjectVersionLessThan(IArchiveVersionInfo info, Object obj, Version compareVersion)
        {
            // A missing archive info or an unknown target version both give false, so an object of
            // unknown version never counts as older.
            Version targetObjVersion = info != null ? info.GetTargetVersion(obj) : null;
            return targetObjVersion != null ? targetObjVersion < compareVersion : false;
        }

        #endregion
    }
}
