/*
 * Builds an XML authentication request for the black, cyan, magenta and yellow cartridges reported
 * by a supplies status processor, and later writes the per-colour results back into that same
 * processor. BuildOCVXmlRequest stores the processor and resets the status of each supported
 * colour. It then asks buildAuthentication for one entry per colour, which reads a per-model
 * verification type and serial-order flag through OcvVerificationTypeFinder and skips cartridges
 * that are not authenticated originals. The entries get ids counting up from 1 and are serialized
 * with a referrer and a locale block, whose language and country come from the current user's
 * registry settings or from kernel32. UpdateSuppliesOCVStatus must follow a build, because it
 * matches response ids against the entries kept from that build.
 */
using System;
using System.Collections;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPToolkit.HPFxApi;
using Com.HP.App.HPTools;
using Com.HP.App.HPAppTools;
using Com.HP.HPXML.Mapper;
using static Com.HP.HPXML.Mapper.UiElementMapper;


namespace Com.HP.App.Alerts
{
	public class OCVXmlRequest
	{
		/// <summary>
		/// CharSet.Auto lets the marshaller pick the kernel32 entry point and string form; the
		/// StringBuilder receives the result and the last size argument is its capacity in
		/// characters.
		/// </summary>
		[DllImport("kernel32.dll", CharSet=CharSet.Auto )]
		static extern int GetLocaleInfo( uint Locale, uint LocalType,StringBuilder  lpLocaleData, uint cchData);
		[DllImport("kernel32.dll", CharSet=CharSet.Auto )]
		static extern int GetGeoInfo( uint GeoId, uint Geotype, StringBuilder  lpGeoData, int cchData, int langid);
		/// <summary>
		/// Set only by BuildOCVXmlRequest and null until then, so the status reset and response
		/// handling both need a build to have run first.
		/// </summary>
		private Com.HP.App.HPAppTools.SuppliesStatusArrayProcessor _ssa;
		/// <summary>
		/// Holds the entries from the latest build, in id order; response matching in
		/// setOCVResponse reads it after the request has been sent.
		/// </summary>
		private Authentication[] authentications;
		
		/// <summary>
		/// Starts with one empty slot, which the build fills or leaves null to signal that nothing
		/// qualified.
		/// </summary>
		public OCVXmlRequest()
		{			
			authentications =new Authentication[1];
		}

		/// <summary>
		/// Each item must be an AuthenticationResponse, or the cast throws; items are applied in
		/// list order, so a later response with the same id overwrites an earlier result.
		/// </summary>
		public void UpdateSuppliesOCVStatus(ArrayList list)
		{
			DebugOutput.WriteLine("Entering UpdateSuppliesOCVStatus", 3);
			for(int i=0;i<list.Count;i++)
			{
				setOCVResponse((AuthenticationResponse)list[i]);
			}
			DebugOutput.WriteLine("Exit UpdateSuppliesOCVStatus", 3);
		}

		public SuppliesStatusArrayProcessor SuppliesOCVStatus
		{
			get{return _ssa;}
		}
		public Authentication[] Authentications
		{
			get{return authentications;}
		}

		/// <summary>
		/// Returns null when no colour produced an entry, or when serialization failed or wrote
		/// nothing; failures are logged, not thrown. Calling it also mutates the given processor's
		/// OCV status fields.
		/// </summary>
		public virtual string BuildOCVXmlRequest(SuppliesStatusArrayProcessor ssa, string printerModel, string printerSerialNumber)
		{
			_ssa = ssa;
			// Each supported colour is reset to Undefined, and the authentications start again from
			// one empty slot, so that an earlier request does not carry over to this one.
			initializeOCVStatus();
			authentications =new Authentication[1];

			Referrer referrer = new Referrer();
			referrer.type = "x-referrer-path";
			// The referrer tags the request with the application version read from preferences.
			referrer.Value = "HPOCV20NPI:" + Preferences.GetValue("AppVersion") +"/individual";
			
			//Assemble the Root element: LocaleInfomationSource
			LocaleInformationSource locale = new LocaleInformationSource();
			locale.type = "printing-device";
			// This combines the user's language with the ISO two-letter country code, for example
			// "en" plus "US". A locale name that already contains a region, such as "en-US", is
			// used as it is.
			string language = GetLanguage();
			locale.Language = (language.IndexOf('-') < 0) ? (language + "-" +GetCountryCode()) : language;
			// The date part comes from the format string, followed by a literal T and the time of
			// day as a separate string.
			locale.TimeStamp = (System.DateTime.Now.ToString("yyyy-MM-ddT" + DateTime.Now.ToString("HH:mm:ss")))  ;
			
			LocaleInformationSource[] Infos ={locale};
			LocaleInformationSources localInfos = new LocaleInformationSources();
			localInfos.LocaleInformationSource = Infos;

			// Ids follow the order in which entries are kept, not fixed colours: with black
			// unsupported and cyan and yellow valid, cyan gets id "1" in slot 0 and yellow gets id
			// "2" in a grown array.
			int index= 1;

			Authentication black=buildAuthentication(index, UiConsumableLabelCodes.Black,printerModel,printerSerialNumber); 
			if(black!=null)
			{
				authentications[0]=black;
				index++;
			}
			
			Authentication cyan=buildAuthentication(index, UiConsumableLabelCodes.Cyan,printerModel,printerSerialNumber); 
			if(cyan!=null)
			{
				addToAuthetications(index,cyan);
				index++;
			}
			
			Authentication magenta=buildAuthentication(index, UiConsumableLabelCodes.Magenta,printerModel,printerSerialNumber);
			if(magenta!=null)
			{
				addToAuthetications(index,magenta);
				index++;
			}

			Authentication yellow=buildAuthentication(index,UiConsumableLabelCodes.Yellow,printerModel,printerSerialNumber); 
			if(yellow!=null)
			{
				addToAuthetications(index,yellow);
			}
			
			// Slot 0 is filled by the first entry that was built, so it stays null only when all
			// four colours were skipped.
			if(authentications[0]==null)
			{
				return null;
			}

			AuthenticationList authList = new AuthenticationList();
			authList.Authentication = authentications;

			AuthenticationRequest xmlRequest = new AuthenticationRequest();
			object[] Items = {referrer, localInfos, authList};
			xmlRequest.Items = Items;
			
			// Serialize the object into memory stream to construct XML and then 
			// return the XML as the sring.

			MemoryStream  memoryStream = null;
			string xmlReq = null;
			
			try
			{			
				// The request is serialized first, then reloaded as a document so that the root
				// element's namespace attributes can be replaced.
				XmlSerializer xmlSerializer = new XmlSerializer(typeof (AuthenticationRequest));			
				memoryStream = new MemoryStream();		
				XmlTextWriter textWriter = new XmlTextWriter (memoryStream, Encoding.UTF8);
				xmlSerializer.Serialize(textWriter, xmlRequest);		
				XmlDocument xmlDoc = new XmlDocument();	

				// A position still at zero means the serializer wrote nothing; xmlReq then stays
				// null.
				if (memoryStream.Position != 0)
				{
					memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

					xmlDoc.Load(memoryStream);			
					// LastChild is taken as the root because the serialized output starts with the
					// XML declaration.
					XmlElement root = (XmlElement) xmlDoc.LastChild;
					// The serializer's own namespace declarations are dropped; the three
					// attributes below take their place, with the request namespace set as the
					// default.
					root.RemoveAllAttributes();
				
					XmlAttribute xsi = xmlDoc.CreateAttribute("xmlns:xsi");
					xsi.Value = "http://www.w3.org/2001/XMLSchema-instance";
					root.Attributes.Append(xsi);

					XmlAttribute schemaLocation = xmlDoc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
					schemaLocation.Value = "http://www.printvendor.example/schemas/imaging/ljs/authenticationrequest/2010/04/27 AuthenticationRequest.xsd";
					root.Attributes.Append(schemaLocation);

					XmlAttribute xmlns = xmlDoc.CreateAttribute("xmlns");
					xmlns.Value = "http://www.printvendor.example/schemas/imaging/ljs/authenticationrequest/2010/04/27";
					root.Attributes.Append(xmlns);

					if (memoryStream.Position != 0)
					  memoryStream.Seek(0, System.IO.SeekOrigin.Begin); // set position to first  byte.

					// The edited document is written back into the same stream, starting from its
					// first byte, and then read out as the returned string.
					xmlDoc.Save(memoryStream);
				
					memoryStream.Seek(0, System.IO.SeekOrigin.Begin); // set position to first  byte.
					System.IO.StreamReader sReader = new StreamReader(memoryStream);
					xmlReq = sReader.ReadToEnd();
				}
			}
			catch(Exception exception)
			{
				// Any error in serialization or reloading is logged and the method returns null.
				DebugOutput.WriteLine("OCVXmlRequest:BuidOCVXml:{0} ", 3, exception.Message);
			}
			finally
			{
				if (memoryStream != null)
					memoryStream.Close();
			}			
			
			return xmlReq;
		}

		public void SendRequest()
		{
		}

		/// <summary>
		/// Returns null when the colour is unsupported, when it has no verification type for this
		/// model, when the cartridge is not both Authenticated and Original, or when its serial
		/// number can't be parsed. Otherwise it returns an entry whose Id is index as text.
		/// </summary>
		private Authentication buildAuthentication(int index, UiConsumableLabelCodes marker, string printerModel, string printerSerialNumber)
		{
			Verification  verifRequest=null;
			UiConsumablesAuthorizationState authState = 0;
			UiConsumablesBrandOptions brand = 0;
			string consumableAuthType = null;
			int mfgDt_year=0;
			int mfgDt_month=0;
			int mfgDt_day=0;
			string mfgModelId= null;
			string mfgLife = null;
			string signature =null;
			string serialNum = null;
			bool reverseSSN = false;
			
			// A colour whose Supported flag is false matches no branch, so its state, brand and
			// type keep their defaults and it ends at the genuine check below.
			if(marker ==UiConsumableLabelCodes.Black && _ssa.BlackSupported)
			{
				consumableAuthType = getOCVVerificationType(_ssa.Device, UiConsumableLabelCodes.Black.ToString());
				if(consumableAuthType!=null)
				{					
					authState = _ssa.BlackCartridgeState;					
					brand = _ssa.BlackCartridgeBrand;
					reverseSSN = needReverseSSN(_ssa.Device, UiConsumableLabelCodes.Black.ToString());
					mfgModelId = _ssa.BlackCartridgeModelInformation;
					mfgLife = _ssa.BlackCartridgeLife;
					mfgDt_year= _ssa.BlackCartridgeManufacturerDate.Year;
					mfgDt_month= _ssa.BlackCartridgeManufacturerDate.Month;
					mfgDt_day = _ssa.BlackCartridgeManufacturerDate.Day;
					serialNum = _ssa.BlackCartridgeSerialNumber;
					signature = _ssa.BlackCartridgeSignature;
				}
				else
				{
					DebugOutput.WriteLine("Black- Fail to read authentication type", 3);
					return null;
				}
			}
			else if(marker == UiConsumableLabelCodes.Cyan && _ssa.CyanSupported)
			{
				consumableAuthType = getOCVVerificationType(_ssa.Device, UiConsumableLabelCodes.Cyan.ToString());
				if(consumableAuthType!=null)
				{					
					authState = _ssa.CyanCartridgeState;					
					brand = _ssa.CyanCartridgeBrand;
					reverseSSN = needReverseSSN(_ssa.Device, UiConsumableLabelCodes.Cyan.ToString());
					mfgModelId = _ssa.CyanCartridgeModelInformation;
					mfgLife = _ssa.CyanCartridgeLife;
					mfgDt_year= _ssa.CyanCartridgeManufacturerDate.Year;
					mfgDt_month= _ssa.CyanCartridgeManufacturerDate.Month;
					mfgDt_day = _ssa.CyanCartridgeManufacturerDate.Day;
					serialNum = _ssa.CyanCartridgeSerialNumber;
					signature = _ssa.CyanCartridgeSignature;
				}
				else
				{
					DebugOutput.WriteLine("cyan- Fail to read authentication type", 3);
					return null;
				}					
			}
			else if(marker ==UiConsumableLabelCodes.Magenta && _ssa.MagentaSupported)
			{
				consumableAuthType = getOCVVerificationType(_ssa.Device, UiConsumableLabelCodes.Magenta.ToString());
				if(consumableAuthType!=null)
				{					
					authState = _ssa.MagentaCartridgeState;					
					brand = _ssa.MagentaCartridgeBrand;
					mfgModelId = _ssa.MagentaCartridgeModelInformation;
					reverseSSN = needReverseSSN(_ssa.Device, UiConsumableLabelCodes.Magenta.ToString());
					mfgLife = _ssa.MagentaCartridgeLife;
					mfgDt_year= _ssa.MagentaCartridgeManufacturerDate.Year;
					mfgDt_month= _ssa.MagentaCartridgeManufacturerDate.Month;
					mfgDt_day = _ssa.MagentaCartridgeManufacturerDate.Day;
					serialNum = _ssa.MagentaCartridgeSerialNumber;
					signature = _ssa.MagentaCartridgeSignature;
				}
				else
				{
					DebugOutput.WriteLine("Magenta- Fail to read authentication type", 3);
					return null;
				}				
			}
			else if(marker == UiConsumableLabelCodes.Yellow && _ssa.YellowSupported)
			{
				consumableAuthType = getOCVVerificationType(_ssa.Device, UiConsumableLabelCodes.Yellow.ToString());
				if(consumableAuthType!=null)
				{					
					authState = _ssa.YellowCartridgeState;					
					brand = _ssa.YellowCartridgeBrand;
					reverseSSN = needReverseSSN(_ssa.Device, UiConsumableLabelCodes.Yellow.ToString());
					mfgModelId = _ssa.YellowCartridgeModelInformation;
					mfgLife = _ssa.YellowCartridgeLife;
					mfgDt_year= _ssa.YellowCartridgeManufacturerDate.Year;
					mfgDt_month= _ssa.YellowCartridgeManufacturerDate.Month;
					mfgDt_day = _ssa.YellowCartridgeManufacturerDate.Day;
					serialNum = _ssa.YellowCartridgeSerialNumber;
					signature = _ssa.YellowCartridgeSignature;
				}
				else
				{
					DebugOutput.WriteLine("Yellow- Fail to read authentication type", 3);
					return null;
				}		
			}


			// Determin eif its a Genuine HP Supplies.
			// AuthState must be AUTHENTICATED.
			if(authState ==Com.HP.HPXML.Mapper.UiElementMapper.UiConsumablesAuthorizationState.Authenticated  && 
				brand == Com.HP.HPXML.Mapper.UiElementMapper.UiConsumablesBrandOptions.Original && 
				consumableAuthType!=null)
			{

				// Each value is copied into a typed VerificationData; the model id and life
				// strings are upper-cased, so they must not be null here.
				verifRequest = new Verification();

				verifRequest.type=consumableAuthType;
				verifRequest.colorMarker = marker;

				VerificationData verifData1 = new VerificationData();
				verifData1.type = "x-laserjet-cartridge-model-indicator";
				verifData1.Value = mfgModelId.ToUpper();
			
				VerificationData verifData2 = new VerificationData();
				verifData2.type = "x-laserjet-cartridge-life";
				verifData2.Value = mfgLife.ToUpper();

				VerificationData verifData3 = new VerificationData();
				verifData3.type = "x-laserjet-cartridge-manu-date";				
				// The date is packed into one number and written as hex; for example year 2012,
				// month 3 and day 15 give 12*512 + 3*32 + 15 = 6255, written as 186F.
				int days = (mfgDt_year-2000 )*512 + mfgDt_month*32 +mfgDt_day;
				string mfgDt = days.ToString("X");
				verifData3.Value = mfgDt;

				VerificationData verifData4 = new VerificationData();
				verifData4.type = "x-laserjet-supplyserialnum";
				string hexSerialNum = null;
				try
				{
					// The serial number must parse as a decimal Int32 and is then written as eight
					// upper-case hex digits, for example 305419896 becomes 12345678.
					int temp = Int32.Parse(serialNum);		
					hexSerialNum = temp.ToString("X8");
				}
				catch(System.Exception ex)
				{
					// A serial number that can't be parsed marks only this colour as NotNecessary;
					// the other colours are still built.
					DebugOutput.WriteLine("Fail to parse the cartridge serial number - error = " + ex.Message, 3);
					if(marker ==UiConsumableLabelCodes.Black && _ssa.BlackSupported)
					{
						_ssa.BlackOcvStatus = OCVAuthenticationStatus.NotNecessary;
					}
					else if(marker== UiConsumableLabelCodes.Cyan && _ssa.CyanSupported)
					{
						_ssa.CyanOcvStatus = OCVAuthenticationStatus.NotNecessary;
					}
					else if(marker==UiConsumableLabelCodes.Magenta && _ssa.MagentaSupported)
					{
						_ssa.MagentaOcvStatus = OCVAuthenticationStatus.NotNecessary;
					}
					else if(marker==UiConsumableLabelCodes.Yellow && _ssa.YellowSupported)
					{
						_ssa.YellowOcvStatus = OCVAuthenticationStatus.NotNecessary;
					}
					return null;
				}
				// When the model asks for it, the two four-digit halves swap places, so 12345678
				// is sent as 56781234.
				if(reverseSSN)
				{
					if(hexSerialNum!=null)
					{
						string str1 = hexSerialNum.Substring(0,4);
						string str2 = hexSerialNum.Substring(4,4);
						verifData4.Value = str2 + str1;
					}
				}
				else
				{
					verifData4.Value = hexSerialNum;
				}				
		
				VerificationData verifData5 = new VerificationData();
				verifData5.type = "x-laserjet-printer-serial-number";
				verifData5.Value = printerSerialNumber;

				VerificationData verifData6 = new VerificationData();
				verifData6.type = "x-laserjet-printer-model-string";				
				// Spaces are removed before upper-casing, so "Model 400 dn" is sent as MODEL400DN.
				string modelStr = printerModel.Replace(" ", "");
				verifData6.Value = modelStr.ToUpper();


				VerificationData verifData7 = null;	
				// The signature is added as a seventh item only for the digital-signature
				// verification type; other types send six items.
				if(consumableAuthType== "x-laserjet-cartridgeDigitalSignature")
				{
					verifData7 = new VerificationData();
					verifData7.type = "x-laserjet-cartridge-signature";
					verifData7.Value = signature;
				}
			
				if(verifData7!=null)
				{
					VerificationData[] dataStruc = { verifData1, verifData2, verifData3, verifData4, verifData5, verifData6, verifData7};
					verifRequest.VerificationData = dataStruc;
				}
				else
				{
					VerificationData[] dataStruc = { verifData1, verifData2, verifData3, verifData4, verifData5, verifData6};
					verifRequest.VerificationData = dataStruc;
				}

				Authentication authRequest = new Authentication();
				authRequest.Id = (index).ToString();
				authRequest.Verification = verifRequest;
				return authRequest;
			}
			else
			{
				// Reached for cartridges that are not both authenticated and Original brand, and
				// for colours that matched no branch above.
				DebugOutput.WriteLine("No a genuine hp", 3);
			}
			
			return null;
		}

		private ArrayList buildAuthenticationList(SuppliesStatusArrayProcessor ssa)
		{
			return null;
		}

		/// <summary>
		/// Only supported colours are reset to Undefined; the status of an unsupported colour is
		/// left as it was.
		/// </summary>
		private void initializeOCVStatus()
		{
			if(_ssa.BlackSupported)
			{
				_ssa.BlackOcvStatus = OCVAuthenticationStatus.Undefined;
			}
			
			if(_ssa.CyanSupported)
			{
				_ssa.CyanOcvStatus = OCVAuthenticationStatus.Undefined;
			}

			if(_ssa.MagentaSupported)
			{
				_ssa.MagentaOcvStatus = OCVAuthenticationStatus.Undefined;
			}
			
			if(_ssa.YellowSupported)
			{
				_ssa.YellowOcvStatus = OCVAuthenticationStatus.Undefined;
			}					
		}

		/// <summary>
		/// Finds the entry whose Id equals the response Id and copies its ResultCode to that
		/// colour; any marker that is not black, cyan or magenta is treated as yellow. An unknown
		/// id changes nothing.
		/// </summary>
		private void setOCVResponse(AuthenticationResponse response)
		{
			for(int i=0;i< authentications.Length;i++)
			{	
				if(response.Id==authentications[i].Id)
				{
					if(authentications[i].Verification.colorMarker==UiConsumableLabelCodes.Black )
					{
						_ssa.BlackOcvStatus = response.ResultCode;
					}
					else if(authentications[i].Verification.colorMarker==UiConsumableLabelCodes.Cyan)
					{
						_ssa.CyanOcvStatus = response.ResultCode;
					}
					else if(authentications[i].Verification.colorMarker==UiConsumableLabelCodes.Magenta )
					{
						_ssa.MagentaOcvStatus = response.ResultCode;
					}
					else
					{
						_ssa.YellowOcvStatus = response.ResultCode;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Index 1 means no earlier entry was kept, so the item takes the empty first slot. Any
		/// other index grows the array by one and appends, which keeps the entries in the order
		/// they were built.
		/// </summary>
		private void addToAuthetications(int index, Authentication item)
		{			
			if(index ==1)
			{
				authentications[0] = item;
			}
			else
			{
				Authentication[] temp = new Authentication[authentications.Length +1];
				Array.Copy(authentications,0,temp, 0, authentications.Length);
				temp[temp.Length -1] = item;
				authentications=temp;
			}
		}

		/// <summary>
		/// Reads a per-colour flag from the same finder that gives the verification type, using
		/// keys such as BLACKSSN or blackSSN for the colour name Black. It returns false when
		/// neither key exists, and the stored value must be a bool or the cast throws.
		/// </summary>
		private bool  needReverseSSN(ClientDevice device, string consumablecode)
		{		
			string rootDir = (string)Preferences.GetValue("RootDirectory");			
			string modelName = (string)device["BaseModelName"];			
			OcvVerificationTypeFinder mapfinder = new OcvVerificationTypeFinder(rootDir, modelName, device.ModelName);
			
			// Only the all-upper and all-lower forms of the colour name are tried, with SSN
			// appended; other casings are not matched.
			string key = consumablecode.ToUpper() + "SSN";
			string key2 = consumablecode.ToLower() + "SSN";
						
			if(mapfinder.Values.Count > 0)
			{
				for(int i=0; i<mapfinder.Values.Count;i++)
				{	
					if(mapfinder.Values.ContainsKey(key))
					{
						return (bool)mapfinder.Values[key];
					}
					else if(mapfinder.Values.ContainsKey(key2))
					{
						return (bool)mapfinder.Values[key2];
					}
				}
			}

			return false;
		}		

		/// <summary>
		/// Looks up the verification type for a colour on this device model, trying the upper-case
		/// colour name before the lower-case one. It returns null when the finder can't be built or
		/// has neither key, and that null makes buildAuthentication skip the colour.
		/// </summary>
		private string getOCVVerificationType(ClientDevice device, string consumableCode)
		{
			DebugOutput.WriteLine("getOCVVerificationType >>", 3);
			string rootDir = (string)Preferences.GetValue("RootDirectory");			
			string modelName =  (string)device["BaseModelName"];			

			OcvVerificationTypeFinder mapfinder = null;
			// A failure to build the finder is logged and reported as null instead of being
			// thrown.
			try
			{
				mapfinder = new OcvVerificationTypeFinder(rootDir, modelName, device.ModelName);
			}
			catch(System.Exception ex)
			{
				DebugOutput.WriteLine("got exception in getOCVVerificationType" + ex.Message, 3);
				return null;
			}
			string key = consumableCode.ToUpper();
			string key2 = consumableCode.ToLower();
			
			if(mapfinder.Values.Count > 0)
			{
				for(int i=0; i<mapfinder.Values.Count;i++)
				{	
					if(mapfinder.Values.ContainsKey(key))
					{
						DebugOutput.WriteLine("Verification type = " + (string)mapfinder.Values[key], 3);
						return (string)mapfinder.Values[key];
					}
					else if(mapfinder.Values.ContainsKey(key2))
					{
						DebugOutput.WriteLine("Verification type = " + (string)mapfinder.Values[key2], 3);
						return (string)mapfinder.Values[key2];
					}
				}
			}

			DebugOutput.WriteLine("Return null from getOCVVerificationType", 3);
			return null;
		}

		/// <summary>
		/// Reads the user's geo id from the Nation registry value and asks GetGeoInfo for its ISO
		/// two-letter code. It returns US when the key or value is missing, or when the value can't
		/// be parsed as an unsigned number.
		/// </summary>
		public static string GetCountryCode()
		{
			const uint GEO_ISO2 = 4;				
			StringBuilder  localInfo = new StringBuilder(256);

			RegistryKey geoKey;
			if((geoKey = Registry.CurrentUser.OpenSubKey("Control Panel\\International\\Geo")) != null)
			{
				object value = geoKey.GetValue("Nation");
				geoKey.Close();
				if (value != null)
				{				        
					try 
					{
						GetGeoInfo(uint.Parse(value.ToString()), GEO_ISO2, localInfo, 256, 0);
					}
					catch(System.Exception ex)
					{
						DebugOutput.WriteLine("GetGeoInfo failed:" + ex.Message,  3);
						return "US";				
					}
					DebugOutput.WriteLine("country code =" + localInfo.ToString(),  3);
					return localInfo.ToString();				
				}
			}
			DebugOutput.WriteLine("Fail getting geo key",3);
			return "US";		
		}


		/// <summary>
		/// Prefers the LocaleName registry value, which may already hold a region such as en-US;
		/// when the key or the value is missing, it falls back to the language reported by the
		/// locale API.
		/// </summary>
		public static string GetLanguage()
		{	
			RegistryKey lastLanguageKey = Registry.CurrentUser.OpenSubKey("Control Panel\\International");
			string returnValue = null;
			if (lastLanguageKey != null )
			{			
				object LocaleName = lastLanguageKey.GetValue("LocaleName");
				lastLanguageKey.Close();
				DebugOutput.WriteLine("found regkey", 3);
				if (LocaleName != null)
				{
					returnValue = LocaleName.ToString();
					DebugOutput.WriteLine("found local name: lang=" + returnValue, 3);
				}
				else
				{
					DebugOutput.WriteLine("local name not found", 3);
					returnValue = GetOSLang();
				}
			}
			else
			{
				DebugOutput.WriteLine("regkey not found", 3);
				returnValue = GetOSLang();
			}
			return returnValue;
		}

		/// <summary>
		/// Queries the user-default locale through GetLocaleInfo, where a positive count means the
		/// buffer holds the language code.
		/// </summary>
		private static string GetOSLang()
		{
			DebugOutput.WriteLine("Enter GetOSLang()", 3);
			string retVal = null;
			// This will get the ISO 639 language name, e.g. "en"
			const uint MAXLEN = 85;
			const uint LOCALE_SISO639LANGNAME = 0x59;
			const uint LOCALE_USER_DEFAULT  = 0x400;
			StringBuilder localInfo = new StringBuilder((int)MAXLEN);			
			int cnt = GetLocaleInfo(LOCALE_USER_DEFAULT , LOCALE_SISO639LANGNAME, localInfo, MAXLEN);

			if(cnt >0)
			{
				retVal = localInfo.ToString();
				DebugOutput.WriteLine("GetLocalInfo success: Local name =" + retVal, 3);
			}
			else
			{
				// On failure this returns a full tag such as "en-US", while success returns only a
				// two-letter code such as "en". The caller appends a country code only to the
				// two-letter form.
				retVal = "en-US";
				DebugOutput.WriteLine("GetLocalInfo failed: Local name =" + retVal, 3);
				
			}
			return retVal;
		}
		
	}

	
	
}
