/*
 * Loads XAML into WPF object trees from application pack resources, assembly manifest resources or
 * strings, and can attach a data context and per-element bindings to the result. The resource
 * entry points open a stream and wrap it in an XmlReader that owns it. The private CreateWpf
 * overloads load from that reader and then call BindWpf, while the public resource methods trace
 * any exception and return null. The string overloads build a ParserContext from a
 * prefix-to-namespace map. AddResourceInfo assembles several loaded resources into a parent,
 * either by assigning each to a property picked by an expression or by appending it to the
 * parent's Children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Markup;
using System.Linq;
using System.Windows.Controls;
using System.Reflection;
using System.Linq.Expressions;
namespace GalveTia.Wpf.Helpers
{
    public static class DynamicWpf
    {
        /// <summary>
        /// new Uri(string) needs an absolute URI, so a relative string throws here, and the calling
        /// method's catch turns that into a null result.
        /// </summary>
        private static Stream ReadFromResource(string uri)
        {
            var res = Application.GetResourceStream(new Uri(uri));
            return res.Stream;
        }
        private static Stream ReadFromEmbeddedResource(Assembly assembly,string resource)
        {
            // GetManifestResourceStream returns null for an unknown name, and XmlReader.Create
            // then throws, which the calling method catches and traces.
            return assembly.GetManifestResourceStream(resource);
        }
        private static XmlReader ReadXmlFromResource(string uri)
        {
            // CloseInput makes disposing the reader in CreateWpf also close the resource stream.
            return XmlReader.Create(ReadFromResource(uri), new XmlReaderSettings { CloseInput = true });
        }
        private static XmlReader ReadXmlFromEmbeddedResource(Assembly assembly, string resource)
        {
            return XmlReader.Create(ReadFromEmbeddedResource(assembly,resource), new XmlReaderSettings { CloseInput = true });
        }

        /// <summary>
        /// A null uri makes new Uri throw inside the try, so the result is still a traced null
        /// rather than an exception.
        /// </summary>
        public static object CreateWpfFromResource(string uri)
        {
            try
            {
                return CreateWpf(ReadXmlFromResource(uri));
            }
            catch(Exception x)
            {
                Trace.TraceError("Unable to read resource {0}. Is this a valid resource?", uri);
                Trace.TraceError("Error {0}", x);
            }
            return null;
        }
        /// <summary>
        /// Unlike the overload without bindings, a null uri returns here without tracing anything.
        /// </summary>
        public static object CreateWpfFromResource(string uri, object context, IEnumerable<DynamicWpfBindingInfo> bindings)
        {
            if (uri == null)
                return null;
            try
            {
                return CreateWpf(ReadXmlFromResource(uri), context, bindings);
            }
            catch (Exception x)
            {
                Trace.TraceError("Unable to read resource {0}. Is this a valid resource?", uri);
                Trace.TraceError("Error {0}", x);
            }
            return null;
        }
        public static object CreateWpfFromEmbeddedResource(Assembly assembly, string resource)
        {
            if (assembly == null)
                return null;

            if (resource == null)
                return null;
            try
            {
                return CreateWpf(ReadXmlFromEmbeddedResource(assembly, resource));
            }
            catch (Exception x)
            {
                Trace.TraceError("Unable to read embedded resource {0} from assembly {1}. Is this a valid embedded resource?", resource, assembly.FullName);
                Trace.TraceError("Error {0}", x);
            }
            return null;
        }
        public static object CreateWpfFromEmbeddedResource(Assembly assembly, string resource, object context, IEnumerable<DynamicWpfBindingInfo> bindings)
        {
            if (assembly == null)
                return null;
            if (resource == null)
                return null;
            try
            {
                return CreateWpf(ReadXmlFromEmbeddedResource(assembly, resource), context, bindings);
            }
            catch (Exception x)
            {
                Trace.TraceError("Unable to read embedded resource {0} from assembly {1}. Is this a valid embedded resource?", resource, assembly.FullName);
                Trace.TraceError("Error {0}", x);
            }
            return null;
        }

        private static dynamic CreateWpf(XmlReader reader)
        {
            // The using disposes the reader, and with it the stream, even when XamlReader.Load
            // throws.
            using (reader)
                return XamlReader.Load(reader);
        }

        private static dynamic CreateWpf(XmlReader reader, object context, IEnumerable<DynamicWpfBindingInfo> bindings)
        {
            if (reader == null)
                return null;
            dynamic loaded;
            // Loading finishes before binding, so a load failure throws before BindWpf is reached.
            using (reader)
                loaded=XamlReader.Load(reader);
            BindWpf(loaded, context, bindings);
            return loaded;
        }

        /// <summary>
        /// The empty prefix sets the default element namespace to WPF presentation, and "x" maps
        /// the XAML language namespace. Both string CreateWpf overloads share this instance and
        /// only read it.
        /// </summary>
        static Dictionary<string, string> _default_ns = new Dictionary<string, string> 
		{ 
			{ "", "http://schemas.microsoft.com/winfx/2006/xaml/presentation" }, 
			{ "x", "http://schemas.microsoft.com/winfx/2006/xaml" }, 
		};
        public static dynamic CreateWpf(string xaml)
        {
           return CreateWpf(xaml,_default_ns);
        }
        /// <summary>
        /// With a null ns no mappings are added, so the XAML must declare its own xmlns. Parse
        /// errors are not caught here and reach the caller.
        /// </summary>
        public static dynamic CreateWpf(string xaml, IDictionary<string, string> ns)
        {
            var parserContext = new ParserContext();
            if(ns!=null)
            foreach (var kv in ns)
            {
                parserContext.XmlnsDictionary.Add(kv.Key, kv.Value);
            }
            return XamlReader.Parse(xaml,parserContext);
        }

        public static dynamic CreateWpf(string xaml, object context, IEnumerable<DynamicWpfBindingInfo> bindings)
        {
           return CreateWpf(xaml,context,bindings,_default_ns);
        }
        public static dynamic CreateWpf(string xaml, object context, IEnumerable<DynamicWpfBindingInfo> bindings,IDictionary<string,string> ns)
        {
            var parserContext = new ParserContext();
            if (ns != null)
                foreach (var kv in ns)
                {
                    parserContext.XmlnsDictionary.Add(kv.Key, kv.Value);
                }
            var loaded = (dynamic)XamlReader.Parse(xaml, parserContext);
            BindWpf(loaded,context, bindings);            
            return loaded;
        }

        /// <summary>
        /// obj must expose BeginInit, EndInit, DataContext and FindName at runtime, as a
        /// FrameworkElement does. If any of the first three fails, the outer catch skips every
        /// binding. Each binding is looked up by x:Name and set on its own, so one failure only
        /// logs a warning and the loop continues. When bindings is null, even DataContext is left
        /// unset.
        /// </summary>
        public static void BindWpf(dynamic obj,object context, IEnumerable<DynamicWpfBindingInfo> bindings)
        {
            if (bindings == null)
                return;

            try
            {
                obj.BeginInit();
                obj.EndInit();
                obj.DataContext = context;

                foreach(var binding in bindings)
                {
                    try
                    {
                        dynamic element = obj.FindName(binding.element);
                        element.SetBinding(binding.property, binding.binding);
                    }
                    catch
                    {
                        Trace.TraceWarning("Unable to bind {0} to {1} using {2}", binding.element, binding.binding.ToString(), binding.property.GetType().ToString());
                    }
                }
            }
            catch
            {
                Trace.TraceInformation("No binding possible");
            }
        }
        /// <summary>
        /// The lambda body must be a direct property access, such as () =&gt; panel.Tag. Only its
        /// PropertyInfo is used, and the value is written to parent, not to the object the lambda
        /// captures. So with parent P and element E, that example sets P.Tag = E.
        /// </summary>
        static bool SetProperty(Expression<Func<object>> propExpression, object parent, object element)
        {
            if (propExpression == null)
                return false;
            var memberExpr = propExpression.Body as MemberExpression;
            if (memberExpr == null)
                return false;
            var prop = memberExpr.Member as PropertyInfo;
            if (prop == null)
                return false;
            
            prop.SetValue(parent, element, null);
            return true;
        }


        /// <summary>
        /// Each item's Resource is loaded with its own Context, or with parent when Context is
        /// null. Results that are not FrameworkElements, including failed loads, are skipped
        /// without notice. The optional ResourceDictionary is loaded with parent as context and
        /// replaces the element's Resources. When no property is assigned, parent.Children is
        /// resolved dynamically, so a parent without Children throws at runtime. A null content
        /// throws on enumeration.
        /// </summary>
        public static void AddResourceInfo(IEnumerable<DynamicWpfResourceInfo> content, dynamic parent)
        {
            foreach (var item in content)
            {
                object ctx = item.Context;
                if (ctx == null)
                    ctx = parent;
                var o = CreateWpfFromResource(item.Resource, ctx, item.ContentBindings) as FrameworkElement;
                if (o != null)
                {
                    if (!string.IsNullOrWhiteSpace(item.ResourceDictionary))
                    {
                        var resdic = CreateWpfFromResource(item.ResourceDictionary, parent, item.ContentBindings) as ResourceDictionary;
                        if (resdic != null)
                        {
                            o.Resources = resdic;
                        }
                    }

                    if (!SetProperty(item.Property, parent, o))
                    {
                        parent.Children.Add(o);
                    }

                }
            }
        }

        /// <summary>
        /// The panel is the parent, so items without a Property are stacked in enumeration order,
        /// and items with one set that property on the panel.
        /// </summary>
        public static StackPanel CreateStackPanelWithContent(IEnumerable<DynamicWpfResourceInfo> content, Orientation orientation = Orientation.Vertical)
        {
            var panel = new StackPanel();
            panel.Orientation = orientation;
            AddResourceInfo(content, panel);
            return panel;
        }

        /// <summary>
        /// The tab's content is always a vertical StackPanel built from the items.
        /// </summary>
        public static TabItem CreateTabItem(string header, IEnumerable<DynamicWpfResourceInfo> content)
        {
            return new TabItem
            {
                Header = header,
                Content = CreateStackPanelWithContent(content, Orientation.Vertical)
            };

        }
    }
}
