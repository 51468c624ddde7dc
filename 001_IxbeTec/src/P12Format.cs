using Microsoft.WindowsAzure.Storage.Table;

namespace IxbeTec
{
	// P12 Formats for getting certificates and keypairs
	public enum P12Format
	{
		/// <summary>
		/// Numeric values may be persisted or passed between roles, so keep them fixed.
		/// </summary>
		Full = 0,
		EndEntity = 1,
		Base64FullChain = 2,
		Base64EndEntity = 3,
		DERCert = 4,
		Base64Cert = 5
	}
}
