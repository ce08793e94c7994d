/*
 * Plain data holders that describe a resource and resource dictionary, a context object, a
 * property expression, and bindings, each pairing an element name string with a dependency
 * property and a Binding.
 */
namespace GalveTia.Wpf.Helpers
{
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.Windows;
	using System.Windows.Data;
	using System;

	public class DynamicWpfBindingInfo
	{
		public string element;
		public DependencyProperty property;
		public Binding binding;
	}

	public class DynamicWpfResourceInfo
	{
		public string Resource;
		public string ResourceDictionary;
		public object Context;
		public IEnumerable<DynamicWpfBindingInfo> ContentBindings;

		public Expression<Func<object>> Property;
	}

}
