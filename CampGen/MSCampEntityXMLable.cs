/*
 * Declares the contract for checking, loading and saving an entity as XML, with each step
 * reporting success as a bool.
 */
namespace Microsoft.CommerceServer.Test.CampGen
{
	public interface MSCampEntityXMLable
	{
		// method to validate if an input XML node is corrent.
		bool XMLValidate();

		// method to load data from an input XMLNode into memory. 
		bool LoadFromXml();
		
		// method to save the entity to disk.
		bool SaveToXml();
	}
}
