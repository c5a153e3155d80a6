// Engine stand-in: not the game engine's logic system. Logic classes, methods, variables and actions kept as
// entities, and the system classes that the logic editor lists, built from a handful of types by reflection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Engine.EntitySystem.LogicSystem;

namespace Engine.EntitySystem
{
	[LogicSystemBrowsable( false )]
	public class LogicSystemManager : Entity
	{
		public static LogicSystemManager Instance { get; internal set; }

		[Browsable( false )]
		public LogicClassManager MapClassManager { get { return Children.OfType<LogicClassManager>().FirstOrDefault(); } }
	}

	[LogicSystemBrowsable( false )]
	public class LogicClassManager : Entity
	{
		[Browsable( false )]
		public IEnumerable<LogicClass> Classes { get { return Children.OfType<LogicClass>().Where( c => !c.IsEditorExcludedFromWorld() ); } }
	}

	public class LogicClassType : EntityType
	{
	}

	[LogicSystemBrowsable( false )]
	public class LogicClass : Entity
	{
		public string ClassName { get; set; }

		[Browsable( false )]
		public LogicClassManager ClassManager { get { return Parent as LogicClassManager; } }

		[Browsable( false )]
		public IEnumerable<LogicMethod> Methods { get { return Children.OfType<LogicMethod>(); } }

		[Browsable( false )]
		public IEnumerable<LogicVariable> Variables { get { return Children.OfType<LogicVariable>(); } }

		public override string ToString()
		{
			return ClassName;
		}
	}

	[LogicSystemBrowsable( false )]
	public class LogicEntityClass : LogicClass
	{
		public string EntityClassName { get; set; }

		[Browsable( false )]
		public EntityTypes.ClassInfo EntityClassInfo { get { return EntityTypes.Instance.GetClassInfoByEntityClassName( EntityClassName ); } }
	}

	[LogicSystemBrowsable( false )]
	public class LogicMethod : Entity
	{
		public string MethodName { get; set; }

		public bool IsEntityEventMethod { get; set; }

		[TypeConverter( typeof( SystemTypeConverter ) )]
		public Type ReturnType { get; set; } = typeof( void );

		[Browsable( false )]
		public LogicClass ParentClass { get { return Parent as LogicClass; } }

		public string ToString( bool withReturnType )
		{
			string text = MethodName + "()";
			if( withReturnType && ReturnType != typeof( void ) )
				text += " : " + ReturnType.Name;
			return text;
		}

		public override string ToString()
		{
			return ToString( true );
		}
	}

	[LogicSystemBrowsable( false )]
	public class LogicVariable : Entity
	{
		public string VariableName { get; set; }

		[TypeConverter( typeof( SystemTypeConverter ) )]
		public Type VariableType { get; set; } = typeof( int );

		/// <summary>A logic variable is named by its VariableName.</summary>
		[Browsable( false )]
		public override string Name
		{
			get { return VariableName ?? ""; }
			set { VariableName = value; }
		}
	}

	/// <summary>Shows and reads a system type of the logic system by its short name.</summary>
	public class SystemTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value )
		{
			string name = (string)value;
			if( name == "Void" )
				return typeof( void );
			LogicSystemClass c = LogicSystemClasses.Instance.GetByName( name );
			if( c == null )
				throw new FormatException( "Unknown type: " + name );
			return c.ClassType;
		}

		public override object ConvertTo( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType )
		{
			return value is Type ? ( (Type)value ).Name : base.ConvertTo( context, culture, value, destinationType );
		}
	}
}

namespace Engine.EntitySystem.LogicSystem
{
	[LogicSystemBrowsable( false )]
	public class LogicDesignerMethod : LogicMethod
	{
		/// <summary>The local variables declared by the method's actions before the one holding the given action (all of them for null).</summary>
		public IEnumerable<LogicLocalVariable> GetAccessedLocalVariables( LogicAction action )
		{
			Entity top = action;
			while( top != null && top.Parent != this )
				top = top.Parent;
			List<LogicLocalVariable> result = new List<LogicLocalVariable>();
			foreach( Entity child in Children )
			{
				if( child == top )
					break;
				LogicDeclareLocalVariableAction declare = child as LogicDeclareLocalVariableAction;
				if( declare != null && !declare.IsEditorExcludedFromWorld() )
					result.Add( new LogicLocalVariable( declare.VariableName, declare.VariableType ) );
			}
			return result;
		}
	}

	public class LogicLocalVariable
	{
		public LogicLocalVariable( string name, Type type )
		{
			Name = name;
			Type = type;
		}

		public string Name { get; private set; }
		public Type Type { get; private set; }
	}

	/// <summary>
	/// An action of a method. Its linked text is plain text: the stand-in writes no link markup.
	/// Arguments are child actions in numbered slots.
	/// </summary>
	[LogicSystemBrowsable( false )]
	public abstract class LogicAction : Entity
	{
		readonly Dictionary<int, LogicAction> arguments = new Dictionary<int, LogicAction>();

		[Browsable( false )]
		public LogicDesignerMethod ParentMethod
		{
			get
			{
				Entity e = Parent;
				while( e != null && !( e is LogicDesignerMethod ) )
					e = e.Parent;
				return (LogicDesignerMethod)e;
			}
		}

		[Browsable( false )]
		public virtual Type[] ParameterTypes { get { return System.Type.EmptyTypes; } }

		public LogicAction GetArgument( int index )
		{
			LogicAction action;
			arguments.TryGetValue( index, out action );
			return action != null && !action.IsSetDeleted ? action : null;
		}

		public void SetArgument( int index, LogicAction action )
		{
			arguments[ index ] = action;
		}

		/// <summary>The statements an action holds (If/Then/Else, loops), or null.</summary>
		public virtual IList<LogicAction> GetChildBrowsableItems()
		{
			return null;
		}

		protected string GetArgumentsText()
		{
			Type[] types = ParameterTypes;
			string[] texts = new string[ types.Length ];
			for( int n = 0; n < types.Length; n++ )
			{
				LogicAction argument = GetArgument( n );
				texts[ n ] = argument != null ? argument.GetLinkedText( false ) : "[" + types[ n ].Name + "]";
			}
			return "( " + string.Join( ", ", texts ) + " )";
		}

		public abstract string GetLinkedText( bool clickable );

		public override string ToString()
		{
			return GetLinkedText( false );
		}
	}

	public abstract class LogicAllowCallDotPathAction : LogicAction
	{
		[Browsable( false )]
		public LogicAction DotPathAction { get; set; }

		public abstract Type GetReturnType();

		protected string GetDotPathText( bool clickable )
		{
			LogicAction dot = DotPathAction != null && !DotPathAction.IsSetDeleted ? DotPathAction : null;
			if( dot == null && ( !clickable || GetReturnType() == typeof( void ) ) )
				return "";
			if( dot is LogicAssignPropertyAction || dot is LogicAssignVariableAction )
				return " " + dot.GetLinkedText( false );
			return dot != null ? "." + dot.GetLinkedText( false ) : "[.]";
		}
	}

	public abstract class LogicCallSystemMemberAction : LogicAllowCallDotPathAction
	{
		public string MethodName { get; protected set; }
		public string PropertyName { get; protected set; }
		public string[] ParameterTypeNames { get; protected set; }
		protected Type classType;

		[Browsable( false )]
		public MethodInfo SystemMethod
		{
			get { return MethodName != null ? LogicSystemClasses.Instance.GetByName( classType.Name ).GetMethod( MethodName, ParameterTypeNames, true ) : null; }
		}

		[Browsable( false )]
		public PropertyInfo SystemProperty
		{
			get { return PropertyName != null ? LogicSystemClasses.Instance.GetByName( classType.Name ).GetProperty( PropertyName, ParameterTypeNames, true ) : null; }
		}

		public override Type[] ParameterTypes
		{
			get { return SystemMethod != null ? SystemMethod.GetParameters().Select( p => p.ParameterType ).ToArray() : System.Type.EmptyTypes; }
		}

		protected void InitMember( Type classType, MemberInfo member )
		{
			this.classType = classType;
			MethodInfo method = member as MethodInfo;
			MethodName = method != null ? method.Name : null;
			PropertyName = method == null ? member.Name : null;
			ParameterTypeNames = method != null ? method.GetParameters().Select( p => p.ParameterType.Name ).ToArray() : new string[ 0 ];
		}

		public override Type GetReturnType()
		{
			return SystemMethod != null ? SystemMethod.ReturnType : SystemProperty.PropertyType;
		}

		protected string GetMemberText( bool clickable )
		{
			if( MethodName != null )
				return MethodName + GetArgumentsText() + GetDotPathText( clickable );
			return PropertyName + GetDotPathText( clickable );
		}
	}

	public class LogicCallStaticSystemMethodAction : LogicCallSystemMemberAction
	{
		public string ClassName { get { return classType.Name; } }

		public void Init( Type classType, MethodInfo method )
		{
			InitMember( classType, method );
		}

		public void Init( Type classType, PropertyInfo property )
		{
			InitMember( classType, property );
		}

		public override string GetLinkedText( bool clickable )
		{
			return ClassName + "." + GetMemberText( clickable );
		}
	}

	public class LogicCallNonStaticMethodAction : LogicCallSystemMemberAction
	{
		public void Init( MethodInfo method )
		{
			InitMember( method.DeclaringType, method );
		}

		public void Init( PropertyInfo property )
		{
			InitMember( property.DeclaringType, property );
		}

		public override string GetLinkedText( bool clickable )
		{
			return GetMemberText( clickable );
		}
	}

	public class LogicGetVariableAction : LogicAllowCallDotPathAction
	{
		public string VariableName { get; set; }

		public override Type GetReturnType()
		{
			LogicDesignerMethod method = ParentMethod;
			foreach( LogicVariable variable in method.ParentClass.Variables )
				if( variable.VariableName == VariableName )
					return variable.VariableType;
			foreach( LogicLocalVariable variable in method.GetAccessedLocalVariables( this ) )
				if( variable.Name == VariableName )
					return variable.Type;
			return null;
		}

		public override string GetLinkedText( bool clickable )
		{
			return VariableName + GetDotPathText( clickable );
		}
	}

	public class LogicCallGetEntityMethodAction : LogicAllowCallDotPathAction
	{
		public override Type[] ParameterTypes { get { return new Type[] { typeof( string ) }; } }

		public override Type GetReturnType()
		{
			return typeof( Entity );
		}

		public override string GetLinkedText( bool clickable )
		{
			return "GetEntity" + GetArgumentsText() + GetDotPathText( clickable );
		}
	}

	public class LogicCallThisMethodAction : LogicAllowCallDotPathAction
	{
		public bool EntityOwnerProperty { get; private set; }

		[Browsable( false )]
		public LogicMethod LogicMethod { get; private set; }

		public void InitAsEntityOwnerProperty()
		{
			EntityOwnerProperty = true;
		}

		public void Init( LogicMethod method )
		{
			LogicMethod = method;
		}

		public override Type GetReturnType()
		{
			if( EntityOwnerProperty )
				return ( (LogicEntityClass)ParentMethod.ParentClass ).EntityClassInfo.EntityClassType;
			return LogicMethod.ReturnType;
		}

		public override string GetLinkedText( bool clickable )
		{
			return ( EntityOwnerProperty ? "Owner" : LogicMethod.MethodName + "()" ) + GetDotPathText( clickable );
		}
	}

	public class LogicCallStaticUserMethodAction : LogicAllowCallDotPathAction
	{
		LogicMethod method;

		public string ClassName { get { return method.ParentClass.ClassName; } }
		public string MethodName { get { return method.MethodName; } }

		public void Init( LogicMethod method )
		{
			this.method = method;
		}

		public override Type GetReturnType()
		{
			return method.ReturnType;
		}

		public override string GetLinkedText( bool clickable )
		{
			return ClassName + "." + MethodName + "()" + GetDotPathText( clickable );
		}
	}

	public class LogicGetConstantValueAction : LogicAllowCallDotPathAction
	{
		Type valueType;

		[Browsable( false )]
		public Type ValueType
		{
			get { return valueType; }
			set
			{
				valueType = value;
				Value = value != null && value.IsValueType ? Activator.CreateInstance( value ) : null;
			}
		}

		public object Value { get; set; }

		public override Type GetReturnType()
		{
			return ValueType;
		}

		public override string GetLinkedText( bool clickable )
		{
			return ( Value != null ? Value.ToString() : "null" ) + GetDotPathText( clickable );
		}
	}

	public class LogicCallAsIsMethodAction : LogicAllowCallDotPathAction
	{
		public bool AsCast { get; private set; }

		public void Init( bool asCast )
		{
			AsCast = asCast;
		}

		public override Type GetReturnType()
		{
			return AsCast ? ( (LogicAllowCallDotPathAction)Parent ).GetReturnType() : typeof( bool );
		}

		public override string GetLinkedText( bool clickable )
		{
			return ( AsCast ? "as" : "is" ) + " " + ( (LogicAllowCallDotPathAction)Parent ).GetReturnType().Name + GetDotPathText( clickable );
		}
	}

	public class LogicEventAction : LogicAction
	{
		public string EventName { get; set; }

		public override string GetLinkedText( bool clickable )
		{
			return "event " + EventName;
		}
	}

	public class LogicAssignPropertyAction : LogicAction
	{
		public override Type[] ParameterTypes { get { return new Type[] { ( (LogicAllowCallDotPathAction)Parent ).GetReturnType() }; } }

		public override string GetLinkedText( bool clickable )
		{
			return "= " + GetArgumentsText();
		}
	}

	public class LogicAssignVariableAction : LogicAction
	{
		public override Type[] ParameterTypes { get { return new Type[] { ( (LogicGetVariableAction)Parent ).GetReturnType() }; } }

		public override string GetLinkedText( bool clickable )
		{
			return "= " + GetArgumentsText();
		}
	}

	public class LogicReturnAction : LogicAction
	{
		public override Type[] ParameterTypes
		{
			get { return ParentMethod.ReturnType != typeof( void ) ? new Type[] { ParentMethod.ReturnType } : System.Type.EmptyTypes; }
		}

		public override string GetLinkedText( bool clickable )
		{
			return "return" + ( ParameterTypes.Length != 0 ? " " + GetArgumentsText() : "" );
		}
	}

	public class LogicDeclareLocalVariableAction : LogicAction
	{
		public string VariableName { get; set; } = "variable";

		[TypeConverter( typeof( SystemTypeConverter ) )]
		public Type VariableType { get; set; } = typeof( int );

		public override string GetLinkedText( bool clickable )
		{
			return "local " + VariableType.Name + " " + VariableName;
		}
	}

	public class LogicCommentAction : LogicAction
	{
		public string Text { get; set; } = "Comment";

		public override string GetLinkedText( bool clickable )
		{
			return "// " + Text;
		}
	}

	/// <summary>If/Then/Else: a condition and the statements it holds.</summary>
	public class LogicConditionAction : LogicAction
	{
		public override Type[] ParameterTypes { get { return new Type[] { typeof( bool ) }; } }

		public override IList<LogicAction> GetChildBrowsableItems()
		{
			return Children.OfType<LogicAction>().Where( a => a != GetArgument( 0 ) ).ToList();
		}

		public override string GetLinkedText( bool clickable )
		{
			return "if " + GetArgumentsText();
		}
	}

	/// <summary>A loop: repeats the statements it holds while its condition is true.</summary>
	public class LogicWhileAction : LogicConditionAction
	{
		public override string GetLinkedText( bool clickable )
		{
			return "while " + GetArgumentsText();
		}
	}

	public class LogicSystemClass
	{
		List<MethodInfo> methods;
		List<PropertyInfo> properties;

		internal LogicSystemClass( Type classType )
		{
			ClassType = classType;
		}

		public Type ClassType { get; private set; }

		public string Name { get { return ClassType.Name; } }

		/// <summary>Called on the instance of a singleton class, as if static.</summary>
		public bool CallStaticOverInstance
		{
			get { return ClassType.GetProperty( "Instance", BindingFlags.Public | BindingFlags.Static ) != null; }
		}

		public LogicSystemClass BaseClass
		{
			get { return ClassType.BaseType != null ? LogicSystemClasses.Instance.GetByName( ClassType.BaseType.Name ) : null; }
		}

		const BindingFlags memberFlags = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

		/// <summary>The public methods of the class whose parameter and return types the logic system knows.</summary>
		public IEnumerable<MethodInfo> Methods
		{
			get
			{
				if( methods == null )
					methods = ClassType.GetMethods( memberFlags ).Where( m => !m.IsSpecialName && !m.IsGenericMethod && !m.Name.StartsWith( "_" ) &&
						LogicSystemClasses.IsKnownType( m.ReturnType ) && m.GetParameters().All( p => LogicSystemClasses.IsKnownType( p.ParameterType ) ) ).ToList();
				return methods;
			}
		}

		public IEnumerable<PropertyInfo> Properties
		{
			get
			{
				if( properties == null )
					properties = ClassType.GetProperties( memberFlags ).Where( p => p.GetGetMethod() != null && p.GetIndexParameters().Length == 0 &&
						LogicSystemClasses.IsKnownType( p.PropertyType ) ).ToList();
				return properties;
			}
		}

		public string GetDisplayName()
		{
			return ClassType.IsEnum ? Name + " (enum)" : Name;
		}

		public string GetMethodDisplayText( MethodInfo method, bool withReturnType )
		{
			string text = method.Name + "(" + string.Join( ", ", method.GetParameters().Select( p => p.ParameterType.Name + " " + p.Name ) ) + ")";
			if( withReturnType && method.ReturnType != typeof( void ) )
				text += " : " + method.ReturnType.Name;
			return text;
		}

		public string GetPropertyDisplayText( PropertyInfo property, bool withType )
		{
			return withType ? property.Name + " : " + property.PropertyType.Name : property.Name;
		}

		public MethodInfo GetMethod( string name, string[] parameterTypeNames, bool searchBaseClasses )
		{
			for( LogicSystemClass c = this; c != null; c = searchBaseClasses ? c.BaseClass : null )
				foreach( MethodInfo method in c.Methods )
					if( method.Name == name && method.GetParameters().Select( p => p.ParameterType.Name ).SequenceEqual( parameterTypeNames ) )
						return method;
			return null;
		}

		public PropertyInfo GetProperty( string name, string[] parameterTypeNames, bool searchBaseClasses )
		{
			for( LogicSystemClass c = this; c != null; c = searchBaseClasses ? c.BaseClass : null )
				foreach( PropertyInfo property in c.Properties )
					if( property.Name == name && parameterTypeNames.Length == 0 )
						return property;
			return null;
		}
	}

	public class LogicSystemClasses
	{
		static LogicSystemClasses instance;
		readonly List<LogicSystemClass> classes = new List<LogicSystemClass>();

		public static LogicSystemClasses Instance
		{
			get
			{
				if( instance == null )
					instance = new LogicSystemClasses();
				return instance;
			}
		}

		LogicSystemClasses()
		{
			Type[] types = { typeof( object ), typeof( string ), typeof( bool ), typeof( int ), typeof( float ), typeof( EMouseButtons ),
				typeof( Engine.MathEx.MathFunctions ), typeof( Engine.MathEx.Vec3 ), typeof( Entity ), typeof( EntityType ) };
			foreach( Type type in types )
				classes.Add( new LogicSystemClass( type ) );

			//the entity classes the logic system may use
			foreach( EntityTypes.ClassInfo info in EntityTypes.Instance.Classes )
			{
				LogicSystemBrowsableAttribute[] a = (LogicSystemBrowsableAttribute[])info.EntityClassType.GetCustomAttributes( typeof( LogicSystemBrowsableAttribute ), true );
				if( info.EntityClassType != typeof( Entity ) && ( a.Length == 0 || a[ 0 ].Browsable ) )
					classes.Add( new LogicSystemClass( info.EntityClassType ) );
			}
		}

		public IEnumerable<LogicSystemClass> Classes { get { return classes; } }

		public LogicSystemClass GetByName( string name )
		{
			return classes.Find( c => c.Name == name );
		}

		internal static bool IsKnownType( Type type )
		{
			if( type == typeof( void ) )
				return true;
			LogicSystemClass c = Instance.GetByName( type.Name );
			return c != null && c.ClassType == type;
		}
	}
}
