/*
 * Declares attributes that only carry metadata: none of them runs logic beyond storing a
 * constructor argument. A few keep that argument in a property with a private setter, so the value
 * is fixed once the attribute is built. The rest are empty markers, and their AttributeUsage
 * settings alone decide where they may be placed and whether one target may carry several.
 */
using System;

namespace Utils
{
	/// <summary>
	/// Indicates that the marked method builds string by format pattern and (optional) arguments.
	/// Parameter, which contains format string, should be given in constructor. The format string
	/// should be in <see cref="string.Format(IFormatProvider,string,object[])"/> -like form
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		/// <param name="formatParameterName">
		/// Specifies which parameter of an annotated method should be treated as format-string
		/// </param>
		public StringFormatMethodAttribute(string formatParameterName) { FormatParameterName = formatParameterName; }
		/// <summary>
		/// Holds the parameter name given to the constructor; the private setter means anyone
		/// reading the attribute through reflection sees only the value set at construction.
		/// </summary>
		public string FormatParameterName { get; private set; }
	}

	/// <summary>
	/// Marker for parameters only, with no data; AllowMultiple false permits at most one per
	/// parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class InvokerParameterNameAttribute : Attribute { }

	/// <summary>
	/// Indicates whether the marked element requires localization.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form chains to the bool constructor with true, so a bare
		/// [LocalizationRequired] means localization is required.
		/// </summary>
		public LocalizationRequiredAttribute() : this(true) { }
		/// <summary>
		/// Passing false marks the element as explicitly not needing localization.
		/// </summary>
		public LocalizationRequiredAttribute(bool required) { Required = required; }
		public bool Required { get; private set; }
	}
	/// <summary>
	/// Indicates that the marked type must be used with explicit base type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		/// <summary>
		/// Stores the type as given; the NotNull annotation states the expectation, but this
		/// constructor does no null check of its own.
		/// </summary>
		public BaseTypeRequiredAttribute([NotNull] Type baseType) { BaseType = baseType; }
		[NotNull]
		public Type BaseType { get; private set; }
	}

	// ASP.NET MVC
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute { public AspMvcAreaMasterLocationFormatAttribute(string format) { } }
	/// <summary>
	/// Assembly-level and repeatable, so one assembly may apply it several times, once per format
	/// string.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute { public AspMvcAreaPartialViewLocationFormatAttribute(string format) { } }
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute { public AspMvcAreaViewLocationFormatAttribute(string format) { } }
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcMasterLocationFormatAttribute : Attribute { public AspMvcMasterLocationFormatAttribute(string format) { } }
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute { public AspMvcPartialViewLocationFormatAttribute(string format) { } }
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcViewLocationFormatAttribute : Attribute { public AspMvcViewLocationFormatAttribute(string format) { } }
	/// <summary>
	/// Parameter-only markers without state, like the template markers below.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute { }
	/// <summary>
	/// Not sealed and has no AttributeUsage of its own, so it takes the defaults (any target,
	/// single use, inherited). The view attributes below derive from it, so a lookup for this base
	/// type also finds them.
	/// </summary>
	public class PathReferenceAttribute : Attribute { }
	/// <summary>
	/// Unlike its base, this one is limited to methods and parameters.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSupressViewErrorAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcTemplateAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

	/// <summary>
	/// Valid on properties and parameters only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
	public sealed class AspMvcActionSelectorAttribute : Attribute { }

	/// <summary>
	/// With Inherited true, lookups that ask for inherited attributes also find it on overrides of
	/// a marked method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
	public sealed class RazorSectionAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	public sealed class InstantHandleAttribute : Attribute { }

	/// <summary>
	/// Method-only marker with no state.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public sealed class PureAttribute : Attribute { }

	/// <summary>
	/// Indicates that the marked property is used from XAML.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	[MeansImplicitUse]
	public class UsedInXaml : Attribute { }
}
