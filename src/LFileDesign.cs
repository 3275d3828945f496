using System.CodeDom;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

// Anchors LFile's toolbox bitmap: outside any namespace, so that the embedded
// resource "FENRALIX.LFile.bmp" is found beside it under that very name.
internal class SomeClass
{
}

namespace FENRALIX
{
	//-----------------------------------------------------------------------
	// The control is always 32x32 (OnSizeChanged): it moves, but does not resize.
	//-----------------------------------------------------------------------
	public class LFileDesigner : ControlDesigner
	{
		public override SelectionRules SelectionRules
		{
			get
			{
				return SelectionRules.Visible | SelectionRules.Moveable;
			}
		}
	}

	//-----------------------------------------------------------------------
	// Writes LFile as a control does, then sets LFName (hidden from the default
	// serializer) last: setting it opens the file with the properties set before.
	//-----------------------------------------------------------------------
	public class LFileSerializer : CodeDomSerializer
	{
		private static CodeDomSerializer ControlSerializer( IDesignerSerializationManager manager )
		{
			return (CodeDomSerializer) manager.GetSerializer( typeof(Control), typeof(CodeDomSerializer) );
		}

		public override object Deserialize( IDesignerSerializationManager manager, object codeObject )
		{
			return ControlSerializer( manager ).Deserialize( manager, codeObject );
		}

		public override object Serialize( IDesignerSerializationManager manager, object value )
		{
			object codeObject = ControlSerializer( manager ).Serialize( manager, value );
			CodeStatementCollection statements = codeObject as CodeStatementCollection;

			if (statements != null)
			{
				statements.Add( new CodeAssignStatement(
					new CodePropertyReferenceExpression( SerializeToExpression( manager, value ), "LFName" ),
					new CodePrimitiveExpression( ((LFile) value).LFName ) ) );
			}

			return codeObject;
		}
	}
}
