using System;
using System.Windows;
using System.Security.Permissions;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Security;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
[Obfuscation(Exclude = true, ApplyToMembers = true)]
sealed class AssemblyCompanyUrlAttribute : Attribute
{
    string _url;
    public AssemblyCompanyUrlAttribute(string url) {
        _url = url; }

    public string CompanyUrl {
        get { return (_url); }
    }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
[Obfuscation(Exclude = true, ApplyToMembers = true)]
sealed class AssemblyCompanyEmailAttribute : Attribute
{
    string _email;
    public AssemblyCompanyEmailAttribute(string email) {
        _email = email; }

    public string CompanyEmail {
        get { return (_email); }
    }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
[Obfuscation(Exclude = true, ApplyToMembers = true)]
sealed class FactoryClassAttribute : Attribute
{
    string _className;
    string _name;
    string[] _names;
    public FactoryClassAttribute(Type classType) {
        _className = classType.FullName;
        _name = classType.Name;
        _names = new string[0]; }

    public FactoryClassAttribute(Type classType, string name) {
        _className = classType.FullName;
        _name = name;
        _names = new string[0]; }

    public FactoryClassAttribute(Type classType, string name, params string[] alternateNames) {
        _className = classType.FullName;
        _name = name;
        _names = alternateNames; }

    public string ClassName {
        get { return (_className); }
    }

    public string Name {
        get { return (_name); }
    }

    public string[] AlternateNames {
        get { return (_names); }
    }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
[Obfuscation(Exclude = true, ApplyToMembers = true)]
sealed class ConnectionStringAttribute : Attribute
{
    string _name;
    string _value;
    string[] _names;
    public ConnectionStringAttribute(string name, string value) {
        _name = name;
        _value = value;
        _names = new string[0]; }

    public ConnectionStringAttribute(string name, string value, params string[] alternateNames) {
        _name = name;
        _value = value;
        _names = alternateNames; }

    public string Name {
        get { return (_name); }
    }

    public string Value {
        get { return (_value); }
    }

    public string[] AlternateNames {
        get { return (_names); }
    }
}
