using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Linq;
using System.ComponentModel;

namespace  GalveTia.Wpf.Helpers
{
    /// <summary>
    /// Helper methods that parse property expressions into details about the member the expression refers to.
    /// </summary>
    public static class PropertySupport
    {
        /// <summary>
        /// Extracts the property name from a property expression.
        /// </summary>
        /// <typeparam name="T">The object type containing the property specified in the expression.</typeparam>
        /// <param name="propertyExpression">The property expression (e.g. p => p.PropertyName)</param>
        /// <returns>The name of the property.</returns>
        public static string ExtractPropertyName<T>(this Expression<Func<T>> propertyExpression)
        {
            // The lambda must be a bare property access such as () => Name; a method call or
            // arithmetic body throws ArgumentException.
            MemberExpression memberExpression;
            ExtractProperty(propertyExpression, out memberExpression);
            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Extracts the setter of a property as a <see cref="Delegate"/> bound to the given object.
        /// </summary>
        /// <param name="property">The source property.</param>
        /// <param name="_this">The object containing the property we want to extract.</param>
        /// <returns>The extracted property <see cref="Delegate"/>, or null if the property has no public setter.</returns>
        public static Delegate ExtractPropertySetter(this PropertyInfo property, object _this)
        {
            MethodInfo setMethod = property.GetSetMethod();
            if (setMethod == null)
            {
                return null;
            }

            // Delegate type is built from the setter's parameters plus its void return, so a
            // setter taking a string yields Action<string>.
            Type[] paramTypes = setMethod
                .GetParameters()
                .Select(p => p.ParameterType)
                .Concat(new Type[] { setMethod.ReturnType })
                .ToArray();

            // Binding to _this makes the delegate an open call on that one instance; _this must be
            // of the property's declaring type.
            return (Delegate.CreateDelegate(Expression.GetDelegateType(paramTypes), _this, setMethod));
        }

        /// <summary>
        /// Extracts the property <see cref="Attribute"/> from the property through an expression.
        /// </summary>
        /// <typeparam name="T">The object type containing the property specified in the expression.</typeparam>
        /// <typeparam name="A">The type of attribute we want to extract from the property.</typeparam>
        /// <param name="propertyExpression">The property expression (e.g. p => p.PropertyName)</param>
        /// <returns>The <see cref="Attribute"/> extracted from the property.</returns>
        public static A ExtractPropertyAttribute<T, A>(this Expression<Func<T>> propertyExpression)
            where A : Attribute
        {
            MemberExpression memberExpression;
            PropertyInfo info = ExtractProperty(propertyExpression, out memberExpression);

            // Inherited attributes are included because the second argument is true.
            var attributes = info.GetCustomAttributes(typeof(A), true);
            // With several matches only the first is returned; none gives null.
            if (attributes.Count() == 0)
                return default(A);
            else 
                return attributes.First() as A;
        }

        /// <summary>
        /// Extracts an attribute for a given method.
        /// </summary>
        /// <typeparam name="A">The type of attribute to look for on the method.</typeparam>
        /// <param name="method">The method to examine.</param>
        public static A ExtractMethodAttribute<A>(this MethodBase method)
            where A : Attribute
        {
            var attributes = method.GetCustomAttributes(typeof(A), true);
            if (attributes.Count() == 0)
                return null;
            else 
                return attributes.First() as A;
        }

        /// <summary>
        /// Extracts the property <see cref="Attribute"/> from  a <see cref="PropertyDescriptor"/>.
        /// </summary>
        /// <typeparam name="A">The type of attribute we want to extract from the <see cref="PropertyDescriptor"/>.</typeparam>
        /// <param name="property">The source <see cref="PropertyDescriptor"/>.</param>
        /// <returns>The <see cref="Attribute"/> extracted from the property.</returns>
        public static A ExtractPropertyAttribute<A>(this PropertyDescriptor property)
            where A : Attribute
        {
            // PropertyDescriptor attributes come from the component model, so they can differ from
            // the reflection attributes of the same property.
            Attribute attr = property.Attributes[typeof(A)];
            if (attr != null && attr is A)
            {
                return attr as A;
            }

            return default(A);
        }

        /// <summary>
        /// Shared by the expression-based helpers so they all reject the same malformed lambdas.
        /// </summary>
        private static PropertyInfo ExtractProperty<T>(this Expression<Func<T>> propertyExpression, out MemberExpression memberExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // A lambda over a value-type property of type object has a Convert node as its body
            // and fails this check.
            memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            }

            // Field access also produces a MemberExpression, so this rejects fields explicitly.
            var property = memberExpression.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
            }

            return property;
        }

    }
}
