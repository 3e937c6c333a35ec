/*
 * Holds a discount award: an award maximum and an expression id, each starting as CampUndefined.
 * Validation requires only the maximum to be set.
 */
using Microsoft.CommerceServer.Test.CampGen;
namespace Microsoft.CommerceServer.Test.DiscGen
{
  public class MSAward : MSCampEntity
	{
		private int m_AwardMax = MSCampConstants.CampUndefined;
		private int m_AwardExprId = MSCampConstants.CampUndefined;
    public MSAward()
      : this(0)
    {
    }

    public MSAward(int exprId)
      : this(0, exprId)
    { }

    /// <summary>
    /// An argument equal to CampUndefined leaves its field undefined. The parameterless constructor
    /// passes 0 for both values through MSAward(int).
    /// </summary>
    public MSAward( int awardMax, 
                    int exprId )
		{
      if( awardMax != MSCampConstants.CampUndefined )
			  m_AwardMax = awardMax;
      if( exprId != MSCampConstants.CampUndefined )
        m_AwardExprId = exprId;
		}

		#region Getters and Setters
    public int Expression
    {
      get{return m_AwardExprId;}
      set{m_AwardExprId = value;}
    }
    public int Max
		{
			get{return m_AwardMax;}
      set{m_AwardMax = value;}
		}
		#endregion

		#region Other methods
		public override bool DBValidate()
    {
      if( m_AwardMax == MSCampConstants.CampUndefined )
        return false;
      return true;
    }
		#endregion
	}
}
