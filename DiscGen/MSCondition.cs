/*
 * Describes the purchase condition of a discount. The condition is either a minimum quantity or a
 * minimum money amount, plus an optional expression id. A single flag selects the basis, and only
 * the amount for the active basis is stored and reported. Writing either amount switches the flag
 * to that basis. Validation asks only that the active amount be set.
 */
using Microsoft.CommerceServer.Test.CampGen;
namespace Microsoft.CommerceServer.Test.DiscGen
{
  public class MSCondition : MSCampEntity
	{
		private bool m_BasedOnQuantity = true;
		private int m_QuantityAmount = MSCampConstants.CampUndefined;
		private double m_MoneyAmount = MSCampConstants.CampUndefined;
		private int m_CondExprId = MSCampConstants.CampUndefined;

    public MSCondition()
      : this(0)
    {}

    /// <summary>
    /// The literal 0 makes C# pick the int quantity overload over the double one, so a default
    /// condition is quantity based with quantity 0.
    /// </summary>
    public MSCondition( int exprId )
      : this(0, exprId)
    {}

    public MSCondition( int qtyAmount, 
                        int exprId )
      : this( true,
              qtyAmount,
              MSCampConstants.CampUndefined,
              exprId )
    {}

    public MSCondition( double mnyAmount,
                        int exprId)
      : this(false,
             MSCampConstants.CampUndefined,
             mnyAmount,
             exprId)
    {}

    /// <summary>
    /// Only the amount that matches basedOnQty is kept; the other stays CampUndefined. Any argument
    /// equal to CampUndefined is also left undefined.
    /// </summary>
    public MSCondition( bool basedOnQty, 
                        int qtyAmount, 
                        double mnyAmount,
                        int exprId)
		{
			m_BasedOnQuantity = basedOnQty;
			if( m_BasedOnQuantity )
			{
        if( qtyAmount != MSCampConstants.CampUndefined )
				  m_QuantityAmount = qtyAmount;
			}
			else
			{
        if( mnyAmount != MSCampConstants.CampUndefined )
				  m_MoneyAmount = mnyAmount;
			}
      if( exprId != MSCampConstants.CampUndefined )
        m_CondExprId = exprId;
		}

		#region Getters and Setters
    public int Expression
    {
      get{return m_CondExprId;}
      set{m_CondExprId = value;}
    }
    public bool BasedOnQuatity
		{
			get{return m_BasedOnQuantity;}
		}
    public int Quatity
		{
			// Reads CampUndefined while the condition is money based, even if a quantity was
			// stored earlier.
			get
			{
				if( m_BasedOnQuantity )
				  return m_QuantityAmount;
				else
					return MSCampConstants.CampUndefined;
			}
			set
			{
				// value must not be undefined
        if( value != MSCampConstants.CampUndefined )
				{
          //if currently based on money
					if( !m_BasedOnQuantity ) 
            m_BasedOnQuantity = true;
					m_QuantityAmount = value;
				}
			}
		}
    public double Money
		{
			get
			{
				if( m_BasedOnQuantity ) 
					return MSCampConstants.CampUndefined;
				else
					return m_MoneyAmount;
			}
			// Assigning CampUndefined is ignored, so it can't clear the amount or change the
			// basis.
			set
			{
				// value must not be undefined
        if( value != MSCampConstants.CampUndefined )
				{
					//if currently based on Quatity
					if( m_BasedOnQuantity ) 
            m_BasedOnQuantity = false;
          m_MoneyAmount = value;
				}
			}
		}
    /// <summary>
    /// True only for a quantity basis with quantity 0 and no expression. Setting true forces that
    /// state; setting false changes nothing.
    /// </summary>
    public bool IsBuyAnything
    {
      get
      {
        if( m_BasedOnQuantity &&
            m_QuantityAmount == 0 &&
            m_CondExprId == MSCampConstants.CampUndefined )
          return true;
        else
          return false;
      }
      set
      {
        if( value )
        {
          m_BasedOnQuantity = true;
          m_CondExprId = MSCampConstants.CampUndefined;
          m_QuantityAmount = 0;
        }
      }
    }
		
		#endregion

		#region Other methods
    public override bool DBValidate()
    {
      if( m_BasedOnQuantity )
      {
        if(m_QuantityAmount == MSCampConstants.CampUndefined )
          return false;
      }
      else
      {
        if( m_MoneyAmount == MSCampConstants.CampUndefined )
          return false;
      }
      return true;
    }
		#endregion
	}
}
