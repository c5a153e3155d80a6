/*
 * Fills a combo box with the logic system's types, optionally limited to a base type and led by
 * void, then ordered by Compare. Each entry is a TypeItem showing the short type name, and
 * GetSelectedType unwraps it, so it only works on boxes filled here.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;

namespace TypeSelection
{
	static class TypeSelector
	{
		class TypeItem
		{
			public Type SystemType;

			public TypeItem( Type type )
			{
				SystemType = type;
			}

			public override string ToString()
			{
				return SystemType.Name;
			}
		}

		/// <summary>
		/// Rank order is void, object, string, primitives, other value types, then Entity and
		/// EntityType ahead of the remaining classes; earlier tests win, so int against string
		/// gives 1.
		/// </summary>
		static int Compare( TypeItem item1, TypeItem item2 )
		{
			Type a = item1.SystemType;
			Type b = item2.SystemType;

			if( a == b )
				return 0;

			//void first
			if( a == typeof( void ) )
				return -1;
			if( b == typeof( void ) )
				return 1;

			//then object
			if( a == typeof( object ) )
				return -1;
			if( b == typeof( object ) )
				return 1;

			//then string
			if( a == typeof( string ) )
				return -1;
			if( b == typeof( string ) )
				return 1;

			//primitive types
			if( a.IsPrimitive && !b.IsPrimitive )
				return -1;
			if( !a.IsPrimitive && b.IsPrimitive )
				return 1;

			//structs before classes
			if( a.IsValueType && !b.IsValueType )
				return -1;
			if( !a.IsValueType && b.IsValueType )
				return 1;

			if( a == typeof( Entity ) )
				return -1;
			if( b == typeof( Entity ) )
				return 1;

			if( a == typeof( EntityType ) )
				return -1;
			if( b == typeof( EntityType ) )
				return 1;

			// Same-rank types fall back to String.Compare on Name, so Boolean sorts before Int32.
			return String.Compare( a.Name, b.Name );
		}

		public static void FillTypeComboBox( ComboBox comboBox, Type baseType, Type selectedType, bool addVoid )
		{
			TypeItem sel = null;

			List<TypeItem> items = new List<TypeItem>();

			if( addVoid )
			{
				TypeItem voidItem = new TypeItem( typeof( void ) );
				items.Add( voidItem );
				if( typeof( void ) == selectedType )
					sel = voidItem;
			}

			foreach( Engine.EntitySystem.LogicSystem.LogicSystemClass info in
				Engine.EntitySystem.LogicSystem.LogicSystemClasses.Instance.Classes )
			{
				Type classType = info.ClassType;

				if( classType == typeof( System.ValueType ) )
					continue;

				if( baseType != null )
				{
					if( !baseType.IsAssignableFrom( classType ) )
						continue;
				}

				//static classes
				if( classType.IsClass && classType.IsAbstract && classType.IsSealed )
					continue;

				TypeItem item = new TypeItem( classType );
				items.Add( item );

				if( classType == selectedType )
					sel = item;
			}

			Engine.Utils.ListUtils.SelectionSort( items, Compare );

			foreach( TypeItem item in items )
				comboBox.Items.Add( item );

			// If selectedType was filtered out or is null, sel stays null and the first item is
			// chosen instead.
			comboBox.SelectedItem = sel;
			if( comboBox.SelectedIndex == -1 )
				if( comboBox.Items.Count != 0 )
					comboBox.SelectedIndex = 0;
		}

		public static void FillTypeComboBoxWithoutVoid( ComboBox comboBox, Type baseType, Type selectedType )
		{
			FillTypeComboBox( comboBox, baseType, selectedType, false );
		}

		public static Type GetSelectedType( ComboBox comboBox )
		{
			if( comboBox.SelectedIndex == -1 )
				return null;
			return ( (TypeItem)comboBox.SelectedItem ).SystemType;
		}
	}
}
