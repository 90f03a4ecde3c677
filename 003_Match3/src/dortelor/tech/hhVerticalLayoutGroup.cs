/*
 * Layout group that stacks its children in a column by passing isVertical as true. The base
 * horizontal input pass runs first because it gathers the child list that the later axis passes
 * use.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dortelor.tech
{
	
	[AddComponentMenu("Layout/HH Vertical Layout Group", 151)]
	public class hhVerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected hhVerticalLayoutGroup()
		{}
		
		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}
		
		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, true);
		}
		
		public override void SetLayoutHorizontal()
		{
			SetChildrenAlongAxis(0, true);
		}
		
		public override void SetLayoutVertical()
		{
			SetChildrenAlongAxis(1, true);
		}
	}
	
}
