/*
 * Builds, through CodeDOM, the C# source of a persistence manager class for each entity type in an
 * entity's assembly that carries TableMapAttribute, and compiles that source in memory into an
 * assembly. The constructor loads the entity's metadata. GeneratorPersistenceManager then builds
 * the compile unit, writes the source out, sets the assembly references and compiles.
 * GenerateCompileUnit points the shared meta field at each mapped entity in turn, so GenerateClass
 * and every member generator it calls read the metadata of the class being emitted. Subclasses
 * supply the database-specific parts: the SQL generator, how one parameter is supplied, and the
 * insert method for tables with an auto-increment column.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Microsoft.CSharp;
using System.Reflection;
using System.Data;
using Minonex.Data;
using Minonex.ORM.Base;


namespace Minonex.ORM.Service
{
    /// <summary>
    /// “˝«ÊPersistenceManagerµƒ∑˛ŒÒ¥˙¿Ì°£
    /// </summary>
    abstract partial class AbstractorPersistenceManagerGenerator : IPersistenceManagerGenerator
    {
        protected string prefix;
        protected string parameterPrefix = "@";
        /// <summary>
        /// The name of this database type begins each generated class name and the source name
        /// passed to OutputSourceCode.
        /// </summary>
        protected DatabaseType dbType;
        /// <summary>
        /// Holds the metadata of the entity currently being generated. It is set from the
        /// constructor's type and switched for each entity inside GenerateCompileUnit.
        /// </summary>
        protected MetaData meta;
        /// <summary>
        /// GenerateNamespace replaces this namespace, and GenerateCompileUnit then fills it with
        /// one class per mapped entity, so GenerateNamespace must run before any types are added.
        /// </summary>
        private CodeNamespace nameSpace;

        /// <summary>
        /// GeneratePersistNew calls this instead of building its own body when the entity has an
        /// auto-increment property.
        /// </summary>
        protected abstract CodeMemberMethod GeneratePersistNewWhenAutoIncrease();
        /// <summary>
        /// Builds the generated call that supplies one field's value, read from the entity argument
        /// named entityName, as a query parameter. GeneratePersistNew emits one call per SQL
        /// parameter field.
        /// </summary>
        protected abstract CodeMethodInvokeExpression AssignParameter(FieldMetaData fm, string entityName);
        /// <summary>
        /// Supplies the SQL generator whose insert statement and ordered parameter field list
        /// GeneratePersistNew uses.
        /// </summary>
        protected abstract SqlGenerator GetSqlGenerator();

        /// <summary>
        /// ¥¥Ω® µÃÂ¿‡µƒGenerator
        /// </summary>
        /// <param name="entityType"></param>
        public AbstractorPersistenceManagerGenerator(Type entityType)
        {
            // Everything generated later reads from this metadata, unless GenerateCompileUnit has
            // temporarily switched it to another entity.
            meta = MetaDataManager.GetMetadata(entityType);
        }

		
		public  Assembly GeneratorPersistenceManager()
        {
		    // modelName is used only to name the source that OutputSourceCode receives.
		    string modelName=meta.ClassName;		
			
		CSharpCodeProvider provider = new CSharpCodeProvider();
		// The provider must report support for both generic type references and generic type
		// declarations, because each generated class derives from a base type closed over its
		// entity.
		bool bGenerics = provider.Supports(GeneratorSupport.GenericTypeReference |   GeneratorSupport.GenericTypeDeclaration);
		if(!bGenerics)
		{
			throw (new Exception("the generator does not support generics!"));
		}
		CodeCompileUnit ccu = GenerateCompileUnit();
		// OutputSourceCode runs before compilation, with a name joining the database type, the
		// class name and "PersistenceManager".
		OutputSourceCode(ccu,provider,this.dbType.ToString() + modelName +"PersistenceManager");
		
		
		CompilerParameters cmpparam=new CompilerParameters();
		// The generated code uses System.Data types, the entity types and the Minonex data and ORM
		// types, so each of their assemblies is referenced by location.
		cmpparam.ReferencedAssemblies.Add(typeof(System.Data.DataSet).Assembly.Location);
		cmpparam.ReferencedAssemblies.Add(typeof(System.Data.IDataReader).Assembly.Location);
		cmpparam.ReferencedAssemblies.Add(meta.EntityType.Assembly.Location);
		cmpparam.ReferencedAssemblies.Add("System.dll");
		cmpparam.ReferencedAssemblies.Add("System.Xml.dll");
		cmpparam.ReferencedAssemblies.Add(typeof(Minonex.Data.DataAccessFactory).Assembly.Location);
		cmpparam.ReferencedAssemblies.Add(typeof(Minonex.ORM.Base.TableMapAttribute).Assembly.Location);
		cmpparam.ReferencedAssemblies.Add(typeof(PersistenceManagerFactory).Assembly.Location);

		// Types in the entity's namespace may derive from classes in other assemblies, so those
		// assemblies are referenced to let the compiler resolve the entities; types whose base is
		// Object add nothing.
		Type[] allType = meta.EntityType.Assembly.GetTypes();
		for(int i=0;i<allType.Length;i++)
		{
		    if(allType[i].Namespace==meta.EntityType.Namespace)
			{
				// BaseType is null for interfaces, which have no base class to add.
				if(allType[i].BaseType!=null && !allType[i].BaseType.Equals(typeof(Object))) 
				{
					cmpparam.ReferencedAssemblies.Add(allType[i].BaseType.Assembly.Location);
				}
			}
		}
		
		// The assembly is compiled in memory only, and debug information is requested as well.
		cmpparam.GenerateInMemory=true;
		cmpparam.IncludeDebugInformation=true;		
		CompilerResults	compilerResult=provider.CompileAssemblyFromDom(cmpparam,ccu);
		
		// Any error aborts generation with every message, warnings included, concatenated into
		// one exception; warnings alone keep the compiled assembly.
		if(compilerResult.Errors.HasErrors)
		{
		    string errorString = "\n Complie Field,Errors:\n";
			foreach(CompilerError er in compilerResult.Errors)
			{
				errorString = errorString+er.ToString()+"\n";
			}
			throw new Exception(errorString);
		}
		else
		{
		    return compilerResult.CompiledAssembly;			    			
		}			
		
	}				
		
		
		/// <summary>
		/// …˙≥…±‡“Î–Ú¡–µƒ“™…˙≥…µƒ¿‡œ‡–≈œ¢
		/// </summary>
		/// <returns></returns>
		private CodeCompileUnit GenerateCompileUnit()
		{
			CodeCompileUnit compileUnit=new CodeCompileUnit();			
			
			// …Ë÷√√¸≥∆ø’º‰
			GenerateNamespace();
			// The namespace object is added to the unit before its comment, imports and types are
			// filled in; the unit holds a reference to it, so later additions still appear.
			compileUnit.Namespaces.Add(nameSpace);
			
			//…Ë÷√◊¢ Õ–≈œ¢
			nameSpace.Comments.Add(GenerateComment());
			
			//≤Â»Î“¿¿µøÈ
			Type[] allType = meta.EntityType.Assembly.GetTypes();
			// Saves the constructor's metadata so meta can be restored after the loop has pointed
			// it at each mapped entity.
			MetaData entityMeta = meta;
			for(int i=0;i<allType.Length;i++)
			{
			// One import is added per type, so namespaces repeat; a type in the global namespace,
			// such as the compiler's <PrivateImplementationDetails>, has none to import.
			if(allType[i].Namespace!=null)
				nameSpace.Imports.Add(new CodeNamespaceImport(allType[i].Namespace));	
			
			// Only types carrying TableMapAttribute get a persistence manager class; every other
			// type contributes only its namespace import.
			TableMapAttribute	tmpattr=(TableMapAttribute)Attribute.GetCustomAttribute(allType[i],typeof(TableMapAttribute));
			if(!object.Equals(tmpattr,null))
				{
					// This reassigns the shared meta field, so every entity type that carries
					// TableMapAttribute in the assembly gets its own class; after the loop meta
					// refers again to the type passed to the constructor.
					meta = MetaDataManager.GetMetadata(allType[i]);
				    nameSpace.Types.Add(GenerateClass());				
				}
			}
			meta = entityMeta;
			
			return compileUnit;		
		}
	
		/// <summary>
		/// …Ë÷√√¸≥∆ø’º‰
		/// </summary>
		/// <returns></returns>
		private CodeNamespace GenerateNamespace()
		{
			// Every generated class goes into this fixed namespace, whatever the entity's own
			// namespace is; that namespace is imported instead.
			nameSpace=new CodeNamespace("Minonex.ORM.PersistenceManagerImp");
			nameSpace.Imports.Add(new CodeNamespaceImport("System"));
			nameSpace.Imports.Add(new CodeNamespaceImport("System.Text"));
			nameSpace.Imports.Add(new CodeNamespaceImport("System.Data"));
			nameSpace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));			
			nameSpace.Imports.Add(new CodeNamespaceImport("Minonex.Data"));
			nameSpace.Imports.Add(new CodeNamespaceImport("Minonex.ORM.Base"));
			nameSpace.Imports.Add(new CodeNamespaceImport("Minonex.ORM.Service"));
			string entityNameSpace= meta.EntityType.Namespace;
			// An entity in the global namespace has a null or empty namespace, so no import is
			// added for it.
			if(!Object.Equals(entityNameSpace,null)&&entityNameSpace !="")
				nameSpace.Imports.Add(new CodeNamespaceImport(entityNameSpace));			
			return	nameSpace;
		}
		
		/// <summary>
		/// …Ë÷√¿‡
		/// </summary>
		/// <returns></returns>
		private CodeTypeDeclaration GenerateClass()
		{
			CodeTypeDeclaration classType = new CodeTypeDeclaration();
			classType.Name			=dbType.ToString()+meta.EntityType.Name+"PersistenceManager";
			// The generated class derives from AbstractPersistenceManager closed over the entity
			// type; the name combines database type and entity name, e.g. a database type
			// SQLSERVER and entity "Order" give "SQLSERVEROrderPersistenceManager".
			classType.BaseTypes.Add(new CodeTypeReference("AbstractPersistenceManager",new CodeTypeReference( meta.ClassName)));
			
			// GeneratePersistenceManagerComment and each member generator below read the shared
			// meta field, so they describe whichever entity GenerateCompileUnit selected.
			classType.Comments.Add(GeneratePersistenceManagerComment(meta.EntityType.Name));
			classType.Members.Add(GenerateConstructor());
			classType.Members.Add(GenerateConstructorWithProperty());
			classType.Members.Add(GenerateConstructorWithDataAccess());
			classType.Members.Add(GenerateDispose());			

			classType.Members.Add(GenerateFindByPrimaryKey());
			classType.Members.Add(GenerateFindByPrimaryKeyWithOption());
			classType.Members.Add(GeneratePersistNew());
			classType.Members.Add(GeneratePersistNewWithOption());
			classType.Members.Add(GeneratePersist());	
			classType.Members.Add(GeneratePersistWithOption());	
			classType.Members.Add(GeneratePersistWithProperties());	
			classType.Members.Add(GenerateAttach());
			classType.Members.Add(GenerateDelete());
			classType.Members.Add(GenerateDeleteChild());
			classType.Members.Add(GenerateDeleteWithOption());
			classType.Members.Add(GenerateDeleteWithFilter());
			classType.Members.Add(GenerateQueryObjects());
			classType.Members.Add(GenerateQueryObjectsWithFilter());
			classType.Members.Add(GenerateQueryObjectsWithSql());
			classType.Members.Add(GeneratePopulateEntity());
			classType.Members.Add(GenerateGetReference());
			classType.Members.Add(GenerateGetReferenceByType());
			classType.Members.Add(GenerateGetReferenceGeneric());
			classType.Members.Add(GenerateGetChildren());
			classType.Members.Add(GenerateGetChildrenByChildrenType());
			classType.Members.Add(GenerateGetChildGeneric());
			classType.Members.Add(GenerateGetPersistenceManager());
			classType.Members.Add(GenerateConvertFromDataRow());
			classType.Members.Add(GenerateConvertToDataRow());
			classType.Members.Add(GenerateGetParameterByProperty());
			classType.Members.Add(GenerateIsExsist());
			classType.Members.Add(GenerateGetRecordCount());
			classType.Members.Add(GenerateBuildKey());
			return classType;
		}
		
		/// <summary>
		/// …Ë÷√µ±«∞¿‡µƒππ‘Ï∫Ø ˝
		/// </summary>
		/// <returns></returns>
		private CodeConstructor GenerateConstructor()
		{
			// Emits a public parameterless constructor with an empty body, which sets no table
			// name, key or mappings.
			CodeConstructor codeCon			=new CodeConstructor();
			codeCon.Attributes				=MemberAttributes.Public;
			
			return codeCon;
		}		
			
		/// <summary>
		/// …Ë÷√µ±«∞¿‡µƒππ‘Ï∫Ø ˝£Œ
		/// </summary>
		/// <returns></returns>
		private CodeConstructor GenerateConstructorWithProperty()
		{
			// Emits a constructor taking a DatabaseProperty. It writes the table name, the key and
			// every mapping from metadata into the class as literals, then forwards the argument
			// to the base constructor.
			CodeConstructor codeCon=new CodeConstructor();
			codeCon.Parameters.Add(new CodeParameterDeclarationExpression(
					"DatabaseProperty","dbp"));
			codeCon.Attributes=MemberAttributes.Public;
			
			CodeAssignStatement tableNameStat = new CodeAssignStatement(
				new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),"tableName")
				,new CodePrimitiveExpression(this.meta.MapTable));
			
			codeCon.Statements.Add(tableNameStat);
			
			// Only the first entry of PrimaryKeys is written into primaryKey, so the metadata
			// needs at least one key.
			CodeAssignStatement primaryKeyStat = new CodeAssignStatement(
				new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),"primaryKey")
				,new CodePrimitiveExpression(this.meta.PrimaryKeys[0]));
			
			codeCon.Statements.Add(primaryKeyStat);

			
			
			// For example, a reference property Customer with foreign key CustomerID gives
			// columnMaps.Add("Customer","CustomerID") and
			// referenceMaps.Add("CustomerID",typeof(Customer)). A child collection goes only into
			// subMaps.
			foreach(FieldMetaData fm in this.meta.FieldMetaDatas.Values)
			{
				
				CodeMethodInvokeExpression invok;
				CodeThisReferenceExpression para=new CodeThisReferenceExpression();
				CodeFieldReferenceExpression reference=new CodeFieldReferenceExpression(para,"columnMaps");
				string columnName=fm.ColumnName;
				if(!fm.IsSubObject)
				{
					// For a reference property the mapped column is the foreign key, not
					// ColumnName.
					if(fm.IsReferenceObject)
						columnName=fm.ForeignKey;
					invok=new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(reference,"Add"),new CodePrimitiveExpression(fm.PropertyName),new CodePrimitiveExpression(columnName));
					codeCon.Statements.Add(invok);
				}
				
				//add reference mapping
				if(fm.IsReferenceObject)
				{
					para=new CodeThisReferenceExpression();
					reference=new CodeFieldReferenceExpression(para,"referenceMaps");
					// referenceMaps is keyed by the same column that columnMaps uses for this
					// property, which links the column to the referenced type.
					invok=new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(reference,"Add"),new CodePrimitiveExpression(columnName),
						new CodeTypeOfExpression(new CodeTypeReference(fm.ReferenceType)));
					codeCon.Statements.Add(invok);
				}
				
				//ÃÌº”◊”¿‡
				if(fm.IsSubObject)
				{
					// Child collections are registered in subMaps by property name and foreign
					// key.
					codeCon.Statements.Add(new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),"subMaps"),"Add",new CodePrimitiveExpression(fm.PropertyName) ,new CodePrimitiveExpression(fm.ForeignKey)));
				}
			}
			
			// The generated constructor hands dbp to the base constructor.
			codeCon.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("dbp"));

			return codeCon;
		}
		
		/// <summary>
		/// …Ë÷√µ±«∞¿‡µƒππ‘Ï∫Ø ˝£Û
		/// </summary>
		/// <returns></returns>
		private CodeConstructor GenerateConstructorWithDataAccess()
		{
			// Emits the same mapping statements as GenerateConstructorWithProperty, but the
			// generated constructor also takes a DataAccess, so a change to the mappings has to be
			// made in both generators.
			CodeConstructor codeCon=new CodeConstructor();
			codeCon.Parameters.Add(new CodeParameterDeclarationExpression(
				"DatabaseProperty","dbp"));
			codeCon.Parameters.Add(
				new CodeParameterDeclarationExpression("DataAccess","dao"));
			codeCon.Attributes=MemberAttributes.Public;
			
			CodeAssignStatement tableNameStat = new CodeAssignStatement(
				new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),"tableName")
				,new CodePrimitiveExpression(this.meta.MapTable));
			CodeAssignStatement primaryKeyStat = new CodeAssignStatement(
				new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),"primaryKey")
				,new CodePrimitiveExpression(this.meta.PrimaryKeys[0]));
			
			codeCon.Statements.Add(tableNameStat);
			codeCon.Statements.Add(primaryKeyStat);

			foreach(FieldMetaData fm in this.meta.FieldMetaDatas.Values)
			{
				
				CodeMethodInvokeExpression invok;
				CodeThisReferenceExpression para=new CodeThisReferenceExpression();
				CodeFieldReferenceExpression reference=new CodeFieldReferenceExpression(para,"columnMaps");
				//add normal property mapping
				string columnName=fm.ColumnName;
				if(!fm.IsSubObject)
				{
					if(fm.IsReferenceObject)
						columnName=fm.ForeignKey;
					invok=new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(reference,"Add"),new CodePrimitiveExpression(fm.PropertyName),new CodePrimitiveExpression(columnName));
					codeCon.Statements.Add(invok);
				}
				
				//add reference mapping
				if(fm.IsReferenceObject)
				{
					para=new CodeThisReferenceExpression();
					reference=new CodeFieldReferenceExpression(para,"referenceMaps");
					invok=new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(reference,"Add"),new CodePrimitiveExpression(columnName),new CodeTypeOfExpression(new CodeTypeReference(fm.ReferenceType)));
					codeCon.Statements.Add(invok);
				}
				
				//add child collection mapping
				if(fm.IsSubObject)
				{
					codeCon.Statements.Add(new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),"subMaps"),"Add",new CodePrimitiveExpression(fm.PropertyName) ,new CodePrimitiveExpression(fm.ForeignKey)));
				}
			}
			// Both arguments go to the base constructor in the order dbp, dao.
			codeCon.BaseConstructorArgs.AddRange(new CodeExpression[]{new CodeVariableReferenceExpression("dbp"),new CodeVariableReferenceExpression("dao")});	

			return codeCon;
		}	
		/// <summary>
		/// …Ë÷√Dispose∑Ωªı
		/// </summary>
		/// <returns></returns>
		private CodeMemberMethod GenerateDispose()
		{
			CodeMemberMethod codemethod=new CodeMemberMethod();
		
			codemethod.Name			="Dispose";
			// Emits an empty public override of Dispose that returns void.
			codemethod.Attributes	= MemberAttributes.Public|MemberAttributes.Override;
			codemethod.ReturnType	=new CodeTypeReference("System.Void");
			
			return codemethod;
		}
		
		
		/// <summary>
		/// …Ë÷√µ±«∞¿‡µƒPersistNew∑Ωªı
		/// </summary>
		/// <returns></returns>
		private CodeMemberMethod GeneratePersistNew()
		{
			//‘⁄∂®“Â±ÌµƒÃÓœÚ◊÷∂Œ ±£¨»Áπ˚”–◊‘‘ˆ–‘£¨«Îµ˜”√‘⁄ ˝æ›ø‚¿ÔÃÊªª∆‰“ª∏ˆ∑Ωªı
			if(meta.HasAutoIncreasePorperty)
				return GeneratePersistNewWhenAutoIncrease();
			//‘⁄±‡“Î±ÌµƒsqlÃÓœÚæ‰◊¥∑˚·‘ÿµÃÂ/»Áπ˚”–◊‘‘ˆ–‘£¨»»AccessŒﬁ∑®¥Œ«–ªª
			else
			{ 					
			// Builds the PersistNew override for entities without an auto-increment property. It
			// inserts the entity, caches it on success and then points each child collection's
			// items at the parent's key.
			CodeMemberMethod codemethod=new CodeMemberMethod();
		
			codemethod.Name			="PersistNew";
			codemethod.Attributes	= MemberAttributes.Public|MemberAttributes.Override;
			codemethod.ReturnType	=new CodeTypeReference("System.Boolean");
				
			// The parameter is named after the entity type with its first letter lowered, so Order
			// becomes order. entityName below repeats the same value, and the generated snippets
			// depend on the two matching.
			codemethod.Parameters.Add(new CodeParameterDeclarationExpression(meta.EntityType,
				(meta.EntityType.Name[0].ToString().ToLower()+meta.EntityType.Name.Remove(0,1))));	
			
			string entityName=meta.EntityType.Name[0].ToString().ToLower()+meta.EntityType.Name.Remove(0,1);
						
			//…˙≥…sql”Ôæ‰µƒ±‰¡ø
			CodeVariableDeclarationStatement cmdTextDec=new CodeVariableDeclarationStatement(
				new CodeTypeReference(typeof(String)),"cmdText",new CodePrimitiveExpression(null));
			codemethod.Statements.Add(cmdTextDec);
			
			//…˙≥……˙≥…√¸¡Ó◊÷∑˚¥Æµƒ”Ôæ‰
			//===========”–onetooneπÿœµ ±»Áπ˚◊”µƒŒﬁ‘ºº¸¬Î”Ÿ¿¥µƒ±ÌœÓ,‘Ú±ÿ–Î∏¸∏ƒsql..............

			SqlStruct sqlStruct=null;

			
			// The insert SQL and its ordered list of parameter fields both come from the
			// subclass's generator.
			sqlStruct=GetSqlGenerator().GenerateSql(meta.EntityType,OperationType.Insert,null);


			string cmdString="";
			// The command type is read at generation time and fixed into the class. Any command
			// type other than Text uses a procedure name instead; for example, table Orders gives
			// sp_Orders_Insert.
			if(ApplicationConfiguration.CommandType==System.Data.CommandType.Text)
                cmdString = sqlStruct.SqlString;
            else
                cmdString = "sp_" + meta.MapTable + "_" + OperationType.Insert.ToString();
			CodeAssignStatement cmdTextAssign=new CodeAssignStatement(new CodeVariableReferenceExpression("cmdText"),
				new CodePrimitiveExpression(cmdString));
			codemethod.Statements.Add(cmdTextAssign);
			
			//…˙≥…ParameterCollection±‰¡ø…˙º∫µƒ”Ôæ‰
			CodeVariableDeclarationStatement pcDec=new CodeVariableDeclarationStatement("Minonex.Data.QueryParameterCollection","qpc",new CodeObjectCreateExpression("Minonex.Data.QueryParameterCollection"));
			// The Execute call below receives qpc together with cmdText.
			codemethod.Statements.Add(pcDec);
			
			//…˙≥…Õ®π˝µ˜”√Æœ÷µPÆœ÷µÃÌº”qpC”Ôæ‰
			int sqlStructFieldLength=sqlStruct.ParamFields.Length;
			// Each parameter field is looked up by name in FieldMetaDatas, and the subclass turns
			// it into a statement, in the order the SQL generator listed the fields.
			for(int i=0;i<sqlStructFieldLength;i++)
			{			    
				string fieldName=sqlStruct.ParamFields[i].FieldName;
				FieldMetaData metaTmp=meta.FieldMetaDatas[fieldName];
				codemethod.Statements.Add(AssignParameter(metaTmp,entityName));
			}
			
			
			//=======================–ﬁ∏ƒ”Ôæ‰==============================
            //œ»÷¥––sqld≤Â»Î£¨»ªƒÛ∏ˆ÷√–Ëcache…æ≥˝
            //========
			//…˙≥…’˝Ω¯––µ˜”√Minonex.Data.DbHelper.ExecuteScalar”Ôæ‰
			CodeMethodInvokeExpression executeExp=new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
				new CodeThisReferenceExpression(),"Execute"),
				new CodeSnippetExpression("CommandType."+ApplicationConfiguration.CommandType.ToString())
				,new CodeVariableReferenceExpression("cmdText"),new CodeVariableReferenceExpression("qpc"));
			// The generated code calls this.Execute with the command type written as a snippet,
			// for example CommandType.Text. Its Boolean result is kept in flag, which the method
			// also returns.
			CodeVariableDeclarationStatement flagDec=new CodeVariableDeclarationStatement(
                new CodeTypeReference(typeof(System.Boolean)), "flag", executeExp);
			codemethod.Statements.Add(flagDec);
			
			// “˝»Î«Â¿Ìª∫¥Ê‘œÚ
			CodeMethodInvokeExpression invExp =new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
				new CodeTypeReferenceExpression("CacheProxy"),"CacheEntity"),
				new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),"BuildKey",
				new CodeArgumentReferenceExpression(entityName)),
                new CodeArgumentReferenceExpression(entityName));
			
			// In the generated code, caching and the child updates below run only when flag is
			// true, and the cache call is also skipped when IgnoreCache is set.
			CodeConditionStatement csStmtIc=new CodeConditionStatement();
         
			csStmtIc.Condition=new CodeSnippetExpression("!IgnoreCache");
			csStmtIc.TrueStatements.Add(invExp);
			CodeConditionStatement cs=new CodeConditionStatement();
			cs.Condition=new CodeVariableReferenceExpression("flag");
			cs.TrueStatements.Add(csStmtIc);
			codemethod.Statements.Add(cs);
			// Ω· ¯

			//“—æ≠π˝ ±ªÚ’ﬂµ⁄“ª¥ŒµƒÀ˘”–◊”¿‡
			//------≈–∂œ◊”¿‡ «∑Ò“—æ≠»°π˝ ±ªÚµ⁄“ª¥Œ»°------
			
			//…˙≥……˙≥…µ⁄“ª¥Œ»°◊”¿‡µƒ”Ôæ‰
			
			//”Î÷˜¿‡µƒ÷˜º¸”Î◊”¿‡µƒ‘⁄◊”¿‡÷–µƒforeign key columnNameœ‡Õ¨µƒ–„∂•£¨¥Ó≤ªÕ¨µƒ≤ÈÀÆµ˜
			FieldMetaData pkDataTmp=this.meta.FieldMetaDatas[this.meta.PrimaryKeys[0]];
			// For each child collection, code is generated only when the child type has no
			// reference property mapped to the collection's foreign key column; in that case the
			// key is a plain property and receives the parent's key value.
			foreach(string str in this.meta.SubObjects)
			{
				FieldMetaData subData=meta.FieldMetaDatas[str];
				MetaData subMeta=MetaDataManager.GetMetadata(meta.FieldMetaDatas[str].SubObjectType);
				bool hasRelated=false;
				// hasRelated becomes true if any reference property of the child maps to the same
				// column as the parent's foreign key.
				foreach(string tmpstr in subMeta.ReferenceObjects)
				{
					if(subMeta.FieldMetaDatas[tmpstr].ColumnName==subData.ForeignKey)
					{
						// “‘÷˜º¸µ˜”√◊”¿‡µƒªÚ∏¯Cache¬ﬂº≠
						hasRelated=true;
					}
				}
				//“‘÷˜º¸µ˜”√◊”¿‡µƒªÚ∏¯Cache¬ﬂº≠
				if(!hasRelated)
				{
				foreach(FieldMetaData fdmtmp in subMeta.FieldMetaDatas.Values)
				{
					// A field matched by column name gives the child property to set. For example,
					// for child collection Lines on Order with foreign key OrderID and key
					// property ID, the generated line is order.Lines[i].OrderID=order.ID.
					if(fdmtmp.ColumnName==subData.ForeignKey)
					{
						string foreignKeyTmp=fdmtmp.PropertyName;
						CodeConditionStatement equStmt=new CodeConditionStatement();
						// A null collection is replaced by an empty EntityList of the child type,
						// so the loop that follows can read Count.
						equStmt.Condition=new CodeSnippetExpression("object.Equals("+
							entityName+"."+(str)+",null)");
						equStmt.TrueStatements.Add(new CodeSnippetStatement("\t\t\t\t    "+entityName+"."+(str)+
							"=new EntityList<"+subData.SubObjectType.Name+">();"));
						// These statements join the flag branch after the cache block, so they run
						// only after a successful insert and after caching.
						cs.TrueStatements.Add(equStmt);
						
						CodeIterationStatement forsqlmts =new CodeIterationStatement();
						forsqlmts.InitStatement=new CodeVariableDeclarationStatement(
							typeof(int),"i",new CodePrimitiveExpression(0));
						forsqlmts.TestExpression=new CodeSnippetExpression("i < "+entityName+"."+(str)+".Count");
						forsqlmts.IncrementStatement=new CodeAssignStatement(
							new CodeVariableReferenceExpression("i"),new CodeSnippetExpression("i+1"));
						forsqlmts.Statements.Add(new CodeSnippetStatement("\t\t\t\t    "+
							entityName+"."+(str)+"[i]."+foreignKeyTmp+"="+entityName+"."+pkDataTmp.PropertyName+";"));
						cs.TrueStatements.Add(forsqlmts);
					}
				}
				}
			}
			
			//…˙≥…return flag”Ôæ‰
			CodeMethodReturnStatement rtStat=new CodeMethodReturnStatement(new CodeVariableReferenceExpression("flag"));
			// The method returns Execute's result whether or not any caching or child statements
			// ran.
			codemethod.Statements.Add(rtStat);
			
			return codemethod;
			}
		}

	}
	
}
