// Stands in for the maker's data service (login, stored procedures, web methods and the /v1 API); it is not the real back end.
using Newtonsoft.Json.Linq;
using static QuaviVik.Server.Store;
using Handlers = System.Collections.Generic.Dictionary<string, System.Func<QuaviVik.Server.Call, Newtonsoft.Json.Linq.JToken>>;

namespace QuaviVik.Server;

/// <summary>The handlers: stored procedures, web methods and /v1 routes, by name.</summary>
public static class Procedures
{
    /// <summary>Stored procedures (POST /procedure/{name}).</summary>
    public static readonly Handlers All = new Handlers(StringComparer.OrdinalIgnoreCase)
    {
        ["Unauthenticate_UserSession"] = c =>
        {
            foreach (var id in c.Ids("IdList").Where(id => c.Store.UserOf(id) == c.User))
            {
                c.Store.Sessions.Remove(id);
            }
            return Table(null);
        },
        ["Get_MultiUser_Notification_Bubble_Counts"] = c =>
        {
            var multi = c.Store.Multis.FirstOrDefault(m => Eq(m["MultiUserId"], c.P("MultiUserId")));
            var counts = new JObject
            {
                ["Authorisations"] = c.Where("AuthorisationAssigns", "MultiUserId").Count(Outstanding),
                ["News"] = Feed(c, multi).Count(),
                ["Messages"] = c.Where("Messages", "MultiUserId").Count(m => (bool?)m["Read"] != true)
            };
            return Table(multi == null ? null : counts.Properties().Select(p => new JObject { ["MultiUserId"] = multi["MultiUserId"], ["Application_Id"] = c.P("Application_Id"), ["Description"] = p.Name, ["Counted"] = p.Value }));
        },
        ["GetDirectDescendants"] = c => Table(c.Store.Multis.Where(m => Eq(m["ParentMultiUserId"], c.P("MultiUserId")) && Eq(m["MultiId"], c.P("MultiId")))
            .Select(m => Pick(m, "MultiUserId", "Firstname", "Surname", "SiteId", "PositionId"))),
        ["Get_MultiUsers_Notification_Email_Address"] = c => Table(c.Store.Multis.Where(m => Eq(m["MultiUserId"], c.P("MultiUserId"))).Select(m => Pick(m, "Email"))),
        ["Get_Pathway"] = c => Table(c.Where("Pathways", "MultiId").Where(r => (c.Int("Id") ?? 0) == 0 || Eq(r["Id"], c.P("Id")))),
        ["Get_Pathway_Group"] = c => Table(OfPathway(c, "PathwayGroups").Select(r =>
        {
            var g = (JObject)r.DeepClone();
            g.Remove("Members");
            g["Is_Member"] = c.Int("MultiUserId") != null && r["Members"] is JArray a && a.Any(m => (int?)m == c.Int("MultiUserId"));
            return g;
        })),
        ["Get_Pathway_Folder"] = c => Table(OfPathway(c, "PathwayFolders")),
        ["Get_Pathway_Icon"] = c => Table(OfPathway(c, "PathwayIcons")),
        ["Get_Pathway_Category"] = c => Table(OfPathway(c, "PathwayCategories")),
        ["Get_Pathway_Item"] = c => Table(OfPathway(c, "PathwayItems").Select(r =>
        {
            var i = (JObject)r.DeepClone();
            var d = (string)r["Action_Data"];
            i["ItemComplete"] = (string)r["Action"] switch
            {
                "Resource" => Done(c, "ResourcesViewed", "ResourceId", d, v => true),
                "Elearning" => Done(c, "ValidProducts", "ProductId", d, v => (double?)v["PercentageComplete"] >= 100),
                "Authorisations" => Done(c, "AuthorisationAssigns", "AuthorisationId", d, v => (string)v["AuthorisedDate"] != null),
                _ => r["ItemComplete"] ?? false
            };
            return i;
        })),
        ["GetMultiUserResourcesViewed"] = c => Table(c.Where("ResourcesViewed", "MultiUserId")),
        ["GetMultiUserValidProducts"] = c => Table(c.Where("ValidProducts", "MultiUserId")),
        ["GetMultiUsersValidCustomCourses"] = c => Table(c.Where("ValidCustomCourses", "MultiUserId")),
        ["GetEventConfig"] = c => Table(c.Where("EventConfig", "MultiUserId")),
        ["GetMultiUserEventsPassed"] = c => Table(c.Where("EventsPassed", "MultiUserId")),
        ["GetAuthorisationAssignViews"] = c => Table(c.Where("AuthorisationAssigns", "MultiUserId")),
        ["Get_Generic_Link"] = c => Table(c.T("GenericLinks").Where(r => c.Match(r) && ((int?)r["Link_Generic_Configuration_Table_Id"] != 2 || c.Below((int?)r["Link_Id"])))),
        ["Get_Generic_Configuration"] = c => Table(c.T("GenericConfigurations").Where(c.Match)),
        ["Get_Generic_Lookup"] = c => Table(c.T("GenericLookups").Where(c.Match)),
        ["GetSites"] = c => Table(c.Where("Sites", "MultiId")),
        // Courses and Search Courses: the user's valid courses, the courses the app's multi uses, the search, a course's tile, registration
        ["GetMultiUserValidCombined"] = c => Table(c.Where("ValidProducts", "MultiUserId").Select(v =>
        {
            var row = (JObject)v.DeepClone();
            row.Merge(c.T("Courses").FirstOrDefault(r => Eq(r["ProductId"], v["ProductId"])));
            return row;
        })),
        ["GetProductTilesUsedByMultiId"] = c => Table(c.Where("ProductTiles", "MultiId")),
        ["GetProducts"] = c => Table(c.T("Courses").Where(r => c.Match(r)
            && (c.Str("Search") == null || ((string)r["Title"] + " " + (string)r["Description"]).Contains(c.Str("Search"), StringComparison.OrdinalIgnoreCase)))),
        ["GetProductTile"] = c => Table(c.T("Courses").Where(c.Match)),
        ["InsertRegistration"] = c =>
        {
            var rows = c.T("Registrations");
            rows.Add(new JObject { ["Id"] = rows.Count + 1, ["Firstname"] = c.P("Firstname"), ["Surname"] = c.P("Surname"), ["Email"] = c.P("Email"), ["ApplicationId"] = c.P("ApplicationId"), ["Create_Id"] = c.Me });
            return Table(new[] { new JObject { ["NewId"] = rows.Count } });
        },
        // Incidents (IncidentsList, IncidentAddEdit)
        ["GetIncidents"] = c => Table(Incidents(c).Where(r => Eq(r["MultiUserId"], c.P("MultiUserId")))),
        ["SaveIncident"] = c =>
        {
            var row = (c.Int("IncidentId") ?? 0) == 0
                ? new JObject { ["IncidentId"] = NewId(c, "Incidents", "IncidentId"), ["CreateDate"] = Now(), ["CreateId"] = c.Me }
                : Incidents(c).FirstOrDefault(r => Eq(r["IncidentId"], c.P("IncidentId")) && c.Below((int?)r["MultiUserId"]));
            if (row == null)
            {
                return Table(null);
            }
            foreach (var p in c.Params.Where(p => !new[] { "IncidentId", "CreateDate", "CreateId" }.Contains(p.Key, StringComparer.OrdinalIgnoreCase)))
            {
                row[p.Key] = p.Value?.DeepClone();
            }
            if (!Incidents(c).Contains(row))
            {
                Incidents(c).Add(row);
            }
            return Table(new[] { row });
        },
        // Quiz: rounds, answers and league points
        ["Get_Generic_SurveySections"] = c => Table(c.Where("SurveyAssigns", "MultiUserId").SelectMany(a => c.T("SurveySections").Where(s => Eq(s["SurveyId"], a["SurveyId"])).Select(s =>
        {
            var r = (JObject)s.DeepClone();
            r["SurveyAssign"] = Pick(a, "Id");
            r["Questions"] = new JArray(c.T("SurveyQuestions").Where(q => Eq(q["SurveySectionId"], s["Id"])));
            return r;
        }))),
        ["Get_Generic_SurveyAnswers"] = c => Table(c.T("SurveyAnswers").Where(a => c.T("SurveyAssigns").Any(s => Eq(s["Id"], a["SurveyAssignId"]) && (int?)s["MultiUserId"] == c.Me)
            && (c.Ids("IdList").Count == 0 || c.Ids("IdList").Contains((string)a["Id"])) && c.Ids("QuestionIdList").Contains((string)a["SurveyQuestionId"]))),
        ["Insert_Generic_SurveyAnswer"] = c => NewRow(c, "SurveyAnswers", "SurveyAssignId", "SurveyQuestionId", "Answer", "Active", "AmendId"),
        ["Create_Generic_League_Point"] = c => NewRow(c, "LeaguePoints", "MultiId", "Value", "Create_Id", "Parent_Id", "Generic_Configuration_Table_Id", "Notes"),
        ["Create_Generic_League_Point_Earner"] = c => NewRow(c, "LeaguePointEarners", "Point_Id", "Create_Id", "Parent_Id", "Generic_Configuration_Table_Id"),
        ["Get_Generic_League_Point"] = c => Table(c.T("LeaguePoints").Where(p => c.Match(p) && (c.P("Earner") as JArray ?? new JArray()).Any(e => c.T("LeaguePointEarners")
            .Any(r => Eq(r["Point_Id"], p["Id"]) && Eq(r["Parent_Id"], e["Object_Id"]) && Eq(r["Generic_Configuration_Table_Id"], e["Type_Id"]))))),
        // Campus: the library and the resources a search result, a Discover file or the library opens
        ["GetResourceCategoriesByMultiId"] = c => Table(c.Where("ResourceCategories", "MultiId")),
        ["GetResourcesByCategoryId"] = c => Table(OfMulti(c, "Resources").Where(r => Eq(r["ResourceCategoryId"], c.P("ResourceCategoryId")))),
        ["GetResourceById"] = c => Table(OfMulti(c, "Resources").Where(r => Eq(r["ResourceId"], c.P("ResourceId")))),
        // Checklists, and the resources and documents that campus, benefits, appraisals and news share
        ["GetAuthorisationsByMultiId"] = c => Table(c.Where("Authorisations", "MultiId")),
        ["GetAuthorisationGroupsByMultiId"] = c => Table(c.Where("AuthorisationGroups", "MultiId")),
        ["Get_Authorisations"] = c => Table(c.T("Authorisations").Where(r => Eq(r["MultiId"], c.Multi?["MultiId"])
            && new[] { "AuthorisationId", "AuthorisationGroupId" }.All(k => c.Ids(k).Count == 0 || c.Ids(k).Contains((string)r[k])))),
        ["Get_AuthorisationAssign"] = c => Table(c.T("AuthorisationAssigns").Where(r => (Eq(r["MultiUserId"], c.P("MultiuserId")) || c.Ids("MultiuserId_List").Contains((string)r["MultiUserId"]))
            && c.Below((int?)r["MultiUserId"]) && c.Ids("AuthorisationGroupId_List").Contains((string)r["AuthorisationGroupID"])).Select(r =>
        {
            var a = (JObject)r.DeepClone();
            a["MultiUserAuthorisationAssignId"] = r["AuthorisationAssignId"];
            a["AuthorisationGroup"] = c.T("AuthorisationGroups").FirstOrDefault(g => Eq(g["AuthorisationGroupId"], r["AuthorisationGroupID"]))?["Description"];
            return a;
        })),
        ["GetAuthorisationsResourceConfigByMultiId"] = c => Table(c.Where("AuthorisationResourceConfigs", "MultiId")),
        ["Get_Evidence_Required_Auths"] = c => Table(c.Where("EvidenceRequiredAuths", "MultiId")),
        ["Get_HIT_Criteria_Links"] = c => Table(c.T("GenericLinks").Where(l => (int?)l["Object_Generic_Configuration_Table_Id"] == 76 && (int?)l["Generic_Configuration_Key_Id"] == 454)
            .Select(l => (Link: l, Assign: c.Where("AuthorisationAssigns", "MultiUserId").FirstOrDefault(a => Eq(a["AuthorisationAssignId"], l["Object_Id"])))).Where(x => x.Assign != null).Select(x =>
        {
            var l = (JObject)x.Link.DeepClone();
            l["Assign_Id"] = x.Assign["AuthorisationAssignId"];
            l["Assigned_Id"] = x.Assign["MultiUserId"];
            return l;
        })),
        ["SelfAuthorisation"] = c => SignOff(c, a =>
        {
            a["SelfAuthDate"] = Now();
            a["NA"] = null;
            // Allowcomments 4: the team member's own sign-off is the authorisation.
            if ((int?)a["Allowcomments"] == 4)
            {
                Authorise(c, a, true, false);
            }
        }),
        ["CancelSelfAuthorisation"] = c => SignOff(c, a =>
        {
            a["SelfAuthDate"] = null;
            if ((int?)a["Allowcomments"] == 4)
            {
                Authorise(c, a, false, false);
            }
        }),
        ["MarkAuthorisationAsNA"] = c => SignOff(c, a =>
        {
            a["NA"] = 1;
            a["NADate"] = Now();
            a["SelfAuthDate"] = null;
        }),
        ["UnMarkAuthorisationAsNA"] = c => SignOff(c, a =>
        {
            a["NA"] = 0;
            a["NADate"] = null;
        }),
        ["Create_AuthorisationAssign_Comment"] = c => Table(new[] { new JObject { ["Id"] = Comment(c, c.Int("AuthorisationAssignId"), c.Str("Comment"), c.Int("Id")) } }),
        ["MarkResourceViewed"] = c =>
        {
            if (!c.Where("ResourcesViewed", "MultiUserId", "ResourceId").Any())
            {
                c.T("ResourcesViewed").Add(new JObject { ["MultiUserId"] = c.P("MultiUserId"), ["ResourceId"] = c.P("ResourceId") });
            }
            return Value("Success");
        },
        ["InsertDocument"] = c => Table(new[] { new JObject { ["NewId"] = Document(c, c.Str("DocumentType"), c.Str("FileName"), c.P("ItemId")) } }),
        ["Create_Generic_Link"] = c => Table(new[] { new JObject { ["Id"] = Link(c, new JObject(c.Params.Where(p => !new[] { "Id", "Amend_Id" }.Contains(p.Key)).Select(p => new JProperty(p.Key, p.Value)))) } }),
        // Certificates and stats
        ["GetSingleUserPassDates"] = c => Table(c.Where("SingleUserPassDates", "SingleId")),
        ["Get_MultiUser_Certificates"] = c =>
        {
            var products = (c.P("Object_Table_Ids") as JArray)?.Select(o => (string)o["Object_Id"]).ToList();
            return Table(c.T("MultiUserPassDates").Where(r => c.Ids("MultiUserId_Idlist").Contains((string)r["MultiUserId"]) && c.Below((int?)r["MultiUserId"])
                && (products == null || products.Contains((string)r["ProductId"]))));
        },
        ["GetOnlineCertificatesConfig"] = c => Table(c.T("OnlineCertificatesConfig").Where(c.Match)),
        ["CheckCourseHasOnlineCertificate"] = c => Table(new[] { new JObject { ["HasOnlineCertificate"] = c.T("OnlineCertificatesConfig").Any(c.Match) ? 1 : 0 } }),
        ["Get_MultiUsersHierarchyInfoLite"] = c => Table(Team(c, c.Int("MultiUserId")).Select(m => Pick(m, "MultiUserId", "MultiId", "Firstname", "Surname", "SiteId", "PositionId"))),
        ["GetPositionsUsedAtMulti"] = c => Table(c.T("Positions").Where(c.Match)),
        // Appraisals (AppraisalsPage, StaffAppraisalsList, StaffAppraisals, AppraisalsContent)
        ["GetAppraisalAssignViewByAppraisalId"] = c => Table(c.T("AppraisalAssigns").Where(a => c.Below((int?)a["EmployeeMultiUserId"])
            && Eq(a["AppraisalId"], c.P("AppraisalId")) != (c.Int("Exclude") == 1))),
        ["GetDocumentsByItemId"] = c => Table(c.Where("Documents", "DocumentType", "ItemId").Where(d => c.Below((int?)d["MultiUserId"])
            || c.T("AppraisalAssigns").Any(a => Eq(a["AppraisalAssignId"], d["ItemId"]) && c.Below((int?)a["EmployeeMultiUserId"])))),
        // Team checklists (the staff tab of the checklists): the team, their counts, a group's tree and the manager's sign-offs
        ["GetDescendants"] = c => Table(c.Store.Multis.Where(m => Eq(m["MultiId"], c.P("MultiId")) && (int?)m["MultiUserId"] != c.Me && c.Below((int?)m["MultiUserId"]))
            .Select(m => Pick(m, "MultiUserId", "Firstname", "Surname"))),
        ["Get_Authorisation_Tool_Counts"] = c => Table(c.T("AuthorisationAssigns").Where(a => (int?)a["MultiUserId"] != c.Me && c.Below((int?)a["MultiUserId"]))
            .GroupBy(a => (int)a["MultiUserId"]).Select(g => new JObject
            {
                ["MultiUserId"] = g.Key,
                ["Number_of_authorisations_Assigned"] = g.Count(),
                ["Number_of_outstanding_authorisation_assigns"] = g.Count(Outstanding)
            })),
        ["Get_AuthorisationGroup_Tree"] = c =>
        {
            var tree = OfMulti(c, "AuthorisationGroups").Where(g => Eq(g["AuthorisationGroupId"], c.P("AuthorisationGroupId"))).ToList();
            for (int n = 0; n < tree.Count; n++)
            {
                tree.AddRange(OfMulti(c, "AuthorisationGroups").Where(g => Eq(g["ParentGroupId"], tree[n]["AuthorisationGroupId"])));
            }
            return Table(tree);
        },
        ["ManagerAuthorisation"] = c => SignOff(c, a => Authorise(c, a, true, false)),
        ["CancelManagerAuthorisation"] = c => SignOff(c, a => Authorise(c, a, false, false)),
        ["ManagerAuthorisation_Multiple"] = c =>
        {
            foreach (var id in c.Ids("AuthorisationAssignIds"))
            {
                Authorise(c, c.T("AuthorisationAssigns").FirstOrDefault(a => Eq(a["AuthorisationAssignId"], id) && c.Below((int?)a["MultiUserId"]))
                    ?? throw new InvalidOperationException("There is no such checklist item."), (bool?)c.P("Unauthorise") != true, true);
            }
            return Value("Success");
        },
    };

    /// <summary>Web methods (POST /method/{name}); the session is the Session param.</summary>
    public static readonly Handlers Methods = new Handlers(StringComparer.OrdinalIgnoreCase)
    {
        ["SsoSet"] = c =>
        {
            var sso = Guid.NewGuid().ToString();
            c.Store.Sso[sso] = (c.User, c.Str("Key"), c.Str("Guid"));
            return Value(sso);
        },
        // News
        ["EndNewsUpload"] = c =>
        {
            var news = c.T("News").FirstOrDefault(n => Eq(n["NewsId"], c.P("Id")) && Eq(n["CreateId"], c.Me));
            var upload = c.T("Uploads").FirstOrDefault(u => Eq(u["Container"], "newsmedia") && Eq(u["Id"], c.P("Id")));
            if (news == null || upload == null)
            {
                return Value(false);
            }
            c.T("Uploads").Remove(upload);
            StoreFile(c, "newsmedia", news["NewsId"] + "." + upload["Extension"], (string)upload["Data"]);
            news["NewsMediaUrl"] = "files/newsmedia/" + news["NewsId"] + "." + upload["Extension"];
            news["Active"] = 1;
            return Value(true);
        },
        // Checklists, and the resources, documents and uploads that campus, benefits, appraisals and news share
        ["GetAzureStorageUrl"] = c => Value(FileUrl(c, c.Str("ContainerName"), c.Str("FileName"))),
        ["GetAzureActivityLogStorageURL"] = c => Value(c.T("Documents").Where(d => Eq(d["DocumentId"], c.P("activityId")) && c.Below((int?)d["MultiUserId"]))
            .Select(d => FileUrl(c, "documents", d["DocumentId"] + "_" + d["FileName"])).FirstOrDefault()),
        ["UploadFilePart"] = c =>
        {
            var upload = c.Where("Uploads", "Container", "Id").FirstOrDefault();
            byte[] chunk = Convert.FromBase64String(c.Str("BytesBase64String"));
            if (c.Int("ChunkNo") == 1)
            {
                c.T("Uploads").Remove(upload);
                c.T("Uploads").Add(new JObject { ["Container"] = c.P("Container"), ["Id"] = c.P("Id"), ["Extension"] = c.P("Extension"), ["Data"] = Convert.ToBase64String(chunk) });
                return Value("Success");
            }
            if (upload == null)
            {
                return Value("The upload was not started.");
            }
            upload["Data"] = Convert.ToBase64String(Convert.FromBase64String((string)upload["Data"]).Concat(chunk).ToArray());
            return Value("Success");
        },
        ["EndDocumentUpload"] = c =>
        {
            var upload = c.T("Uploads").FirstOrDefault(u => Eq(u["Container"], "documents") && Eq(u["Id"], c.P("Id")));
            var document = c.T("Documents").FirstOrDefault(d => Eq(d["DocumentId"], c.P("Id")) && c.Below((int?)d["MultiUserId"]));
            if (upload == null || document == null)
            {
                return Value("");
            }
            c.T("Uploads").Remove(upload);
            return Value(StoreFile(c, "documents", document["DocumentId"] + "_" + document["FileName"], (string)upload["Data"]));
        },
        // Certificates and stats
        ["GetProductsUsed"] = c => Table(c.T("Courses").Select(r => new JObject(r) { ["Active"] = r["Active"] ?? true })),
    };

    /// <summary>/v1 routes by "METHOD path" (path without /v1/, as sent).</summary>
    public static readonly Handlers Routes = new Handlers(StringComparer.OrdinalIgnoreCase)
    {
        ["GET account/apienabled"] = c => c.T("ApiAccounts").Any(a => (int?)a["MultiUserId"] == c.Me),
        // News
        ["GET news"] = c => new JArray(Feed(c, c.Multi)
            .OrderByDescending(n => (string)n["CreateDate"]).ThenByDescending(n => (int)n["NewsId"])
            .Select(n =>
            {
                var v = (JObject)n.DeepClone();
                v.Remove("Recipients");
                return v;
            })),
        ["GET news/recipients"] = c => new JArray(c.Store.Multis.Where(m => Eq(m["MultiId"], c.Multi?["MultiId"]) && (int?)m["MultiUserId"] != c.Me && c.Below((int?)m["MultiUserId"]))
                .Select(m => Recipient("User", m["MultiUserId"], m["Firstname"] + " " + m["Surname"]))
            .Concat(c.T("Positions").Where(p => Eq(p["MultiId"], c.Multi?["MultiId"])).Select(p => Recipient("Position", p["PositionId"], p["Description"])))
            .Concat(c.T("Sites").Where(s => Eq(s["MultiId"], c.Multi?["MultiId"])).Select(s => Recipient("Site", s["SiteId"], s["SiteName"])))
            .Concat(c.T("Divisions").Where(d => Eq(d["MultiId"], c.Multi?["MultiId"])).Select(d => Recipient("Division", d["DivisionId"], d["Description"])))
            .Concat(c.Store.Multis.Any(m => Eq(m["ParentMultiUserId"], c.Me)) ? new[] { Recipient("MyStaff", 0, "All my staff") } : new JObject[0])),
        ["POST news/New"] = c =>
        {
            var multi = c.Multi ?? throw new InvalidOperationException("Only a multi user can post news.");
            List<string> To(string name) => (c.Str(name) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            var sites = To("ToSiteIds").Concat(c.T("Divisions").Where(d => To("ToDivisionIds").Contains((string)d["DivisionId"])).SelectMany(d => d["SiteIds"].Select(i => (string)i))).ToList();
            // Positions, sites and divisions reach only the poster's staff unless NotJustDescendants is 1.
            var to = c.Store.Multis.Where(m => Eq(m["MultiId"], multi["MultiId"]) && (int?)m["MultiUserId"] != c.Me && (To("ToMultiUserIds").Contains((string)m["MultiUserId"])
                || ((c.Int("NotJustDescendants") == 1 || c.Below((int?)m["MultiUserId"])) && (To("ToPositionIds").Contains((string)m["PositionId"]) || sites.Contains((string)m["SiteId"])))
                || (c.Int("SendToAllDescendants") > 0 && c.Below((int?)m["MultiUserId"])))).Select(m => m["MultiUserId"]).ToList();
            var news = (JObject)c.Body.DeepClone();
            news["NewsId"] = NewId(c, "News", "NewsId");
            news["MultiId"] = multi["MultiId"];
            news["CreateId"] = c.Me;
            news["CreateDate"] = Now();
            news["Recipients"] = new JArray(to);
            c.T("News").Add(news);
            return new JObject { ["NewsId"] = news["NewsId"], ["TotalRecipients"] = (int?)news["GlobalNews"] == 1 ? 0 : to.Count };
        },
        // Campus: the channels, their widgets' data, single sign-on to the portals and the search
        ["GET campus/channels"] = c => new JArray(OfMulti(c, "CampusChannels").Select(r => Without(r, "MultiId"))),
        ["POST campus/widget/progress"] = c =>
        {
            var parts = new[]
            {
                ("Courses", c.T("ValidProducts").Where(v => (int?)v["MultiUserId"] == c.Me).Select(v => (decimal?)v["PercentageComplete"] ?? 0)),
                ("Checklists", c.T("AuthorisationAssigns").Where(a => (int?)a["MultiUserId"] == c.Me).Select(a => (string)a["AuthorisedDate"] != null ? 100m : 0m))
            }.Select(p => new JObject { ["Ref"] = p.Item1, ["Percentage"] = p.Item2.DefaultIfEmpty().Average() }).ToList();
            return new JObject { ["Ref"] = "Progress", ["Percentage"] = parts.Average(p => (decimal)p["Percentage"]), ["Items"] = new JArray(parts) };
        },
        ["POST campus/discover/feed"] = c =>
        {
            var vars = (c.Body?["Variables"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            var parent = (string)vars.FirstOrDefault(v => (string)v["Ref"] == "filter")?["Value"];
            var text = (string)vars.FirstOrDefault(v => (string)v["Ref"] == "text")?["Value"];
            var items = OfMulti(c, "CampusFeedItems").Where(r => (text != null && parent == null) || Eq(r["ParentId"], parent ?? "0"))
                .Where(r => text == null || ((string)r["Name"]).Contains(text, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => (bool?)r["Pinned"] == true).ThenBy(r => (int)r["Id"]).ToList();
            int page = (int?)c.Body?["Page"] ?? 1, size = (int?)c.Body?["PageSize"] ?? 12;
            return new JObject
            {
                ["Items"] = new JArray(items.Skip((page - 1) * size).Take(size).Select(r => FeedItem(c, r))),
                ["Tags"] = new JArray(items.Select(r => (string)r["Tag"]).Where(t => t != null).Distinct())
            };
        },
        ["GET campus/discover/item/{id}/action"] = c =>
        {
            var item = OfMulti(c, "CampusFeedItems").First(r => Eq(r["Id"], c.P("id")));
            var resource = OfMulti(c, "Resources").First(r => Eq(r["ResourceId"], item["ResourceId"]));
            return new JObject { ["Items"] = new JArray(new JObject { ["Id"] = item["Id"], ["Action"] = new JArray(Prop("absoluteurl", ResourceUrl(c, resource))) }) };
        },
        ["GET account/user/sso"] = c =>
        {
            var url = c.Str("url") ?? "";
            if (!c.T("SsoUrls").Any(s => url.StartsWith((string)s["url"], StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException("Single sign-on is not set up for " + url);
            }
            var sso = Guid.NewGuid().ToString();
            c.Store.Sso[sso] = (c.User, url, "Campus");
            return new JObject { ["Description"] = sso };
        },
        ["GET campus/search"] = c =>
        {
            var term = c.Str("term") ?? "";
            c.T("CampusSearchHistory").Add(new JObject { ["MultiUserId"] = c.Me, ["Term"] = term, ["Archived"] = false });
            var courses = OfMulti(c, "CampusCourses").Where(r => ((string)r["Name"]).Contains(term, StringComparison.OrdinalIgnoreCase))
                .Select(r => r["CustomCourseId"] != null ? Result((string)r["Name"], "eLearning", "CustomCourse", r["CustomCourseId"]) : Result((string)r["Name"], "eLearning", "Product", r["ProductId"]));
            var resources = OfMulti(c, "Resources").Where(r => ((string)r["Description"]).Contains(term, StringComparison.OrdinalIgnoreCase))
                .Select(r => Result((string)r["Description"], "Bookshelf", "Resource", r["ResourceId"]));
            return new JArray(Group("Search", courses.Concat(resources)));
        },
        ["GET campus/search/autocomplete"] = c =>
        {
            var rows = c.T("CampusSearchHistory");
            var history = rows.Where(r => (int?)r["MultiUserId"] == c.Me && (bool?)r["Archived"] != true).Select(r => (string)r["Term"]).Reverse().Distinct(StringComparer.OrdinalIgnoreCase);
            var popular = rows.GroupBy(r => ((string)r["Term"]).ToLowerInvariant()).OrderByDescending(g => g.Count()).Take(5).Select(g => g.Key);
            return new JArray(Group("History", history.Select(t => new JObject { ["Name"] = t })), Group("Popular", popular.Select(t => new JObject { ["Name"] = t })));
        },
        ["DELETE campus/search/history"] = c =>
        {
            var rows = c.T("CampusSearchHistory").Where(r => (int?)r["MultiUserId"] == c.Me && string.Equals((string)r["Term"], c.Str("term"), StringComparison.OrdinalIgnoreCase)).ToList();
            rows.ForEach(r => r["Archived"] = true);
            return rows.Count;
        },
        // Checklists, and the documents that appraisals share
        ["GET authorisations/AuthCommentList"] = c =>
        {
            var assigns = c.T("AuthorisationAssigns").Where(a => (int?)a["MultiUserId"] == (c.Int("MultiUserId") ?? c.Me)).Select(a => (string)a["AuthorisationAssignId"]).ToList();
            return new JArray(c.T("AuthorisationAssignComments").Where(m => assigns.Contains((string)m["AuthorisationAssignId"])));
        },
        ["POST authorisations/CreateAuthAssignComment"] = c => new JObject { ["Id"] = Comment(c, c.Int("AssignId"), c.Str("Comment"), null) },
        ["POST misc/GenericLink"] = c => new JObject { ["Id"] = Link(c, (JObject)c.Body.DeepClone()) },
        ["POST misc/Document"] = c =>
        {
            var body = (JObject)c.Body;
            int id = Document(c, (string)body["DocumentType"], (string)body["FileName"], body["ItemId"]);
            StoreFile(c, (string)body["Container"], id + "_" + body["FileName"], (string)body["BytesBase64String"]);
            return new JObject { ["Id"] = id };
        },
        // Certificates and stats
        ["GET misc/Descendants"] = c => new JArray(Team(c, c.Me).Where(m => (int?)m["MultiUserId"] != c.Me).Select(m =>
        {
            var d = Pick(m, "MultiUserId", "MultiId", "Firstname", "Surname", "VirtualUser");
            d["FullName"] = m["Firstname"] + " " + m["Surname"];
            return d;
        })),
        ["GET stats/MultiUserCertificates"] = c => new JArray(c.Where("MultiUserPassDates", "MultiUserId")),
        ["GET stats/StatsSummary"] = c =>
        {
            var team = Courses(c).Where(p => p.Key != c.Me).ToList();
            var rows = team.SelectMany(p => p).ToList();
            var accessed = c.T("Courses").OrderByDescending(p => rows.Count(v => Eq(v["ProductId"], p["ProductId"]) && (string)v["CurrentStatus"] != "-3")).ToList();
            int Percent(string status) => team.Count == 0 ? 0 : team.Count(p => p.All(v => (string)v["CurrentStatus"] == status)) * 100 / team.Count;
            return new JArray(new JObject
            {
                ["PercentCompliant"] = Percent("-1"),
                ["PercentNotStarted"] = Percent("-3"),
                ["NotStarted"] = rows.Count(v => (string)v["CurrentStatus"] == "-3"),
                ["MostAccessed"] = accessed.FirstOrDefault()?["Title"],
                ["MostAccessedProductId"] = accessed.FirstOrDefault()?["ProductId"],
                ["LeastAccessed"] = accessed.LastOrDefault()?["Title"],
                ["LeastAccessedProductId"] = accessed.LastOrDefault()?["ProductId"],
            });
        },
        ["GET stats/CombinedStatsProductsQuery"] = c =>
        {
            var term = c.Str("SearchTerm") ?? "";
            int size = c.Int("PageSize") ?? 50;
            return new JArray(Courses(c)
                .Where(p => !Eq(c.P("FailedCourses"), "true") || p.Any(v => (string)v["CurrentStatus"] == "-2"))
                .Where(p => c.Store.Multis.Any(m => (int?)m["MultiUserId"] == p.Key && (m["Firstname"] + " " + m["Surname"] + " "
                    + c.T("Positions").FirstOrDefault(o => Eq(o["PositionId"], m["PositionId"]))?["Description"]).Contains(term, StringComparison.OrdinalIgnoreCase)))
                .Skip((c.Int("CurrentPageIndex") ?? 0) * size).Take(size)
                .SelectMany(p => p.Select(v => Pick(v, "MultiUserId", "ProductId", "CurrentStatus"))));
        },
        // Coffee chats: the user's chats; archiving one (for him) or bringing it back, marking it complete
        ["GET coffeechat"] = c => new JArray(CoffeeChats(c).Select(r => CoffeeChat(c, r))),
        ["POST coffeechat/{id}/archive"] = c =>
        {
            var chat = CoffeeChats(c).First(r => Eq(r["Id"], c.P("id")));
            var by = new JArray(chat["ArchivedBy"].Where(m => (int?)m != c.Me));
            if ((bool?)c.P("Archived") != false)
            {
                by.Add(c.Me);
            }
            chat["ArchivedBy"] = by;
            return CoffeeChat(c, chat);
        },
        ["POST coffeechat/{id}/complete"] = c =>
        {
            var chat = CoffeeChats(c).First(r => Eq(r["Id"], c.P("id")));
            chat["Completed"] = true;
            return CoffeeChat(c, chat);
        },
    };

    /// <summary>A result set of one table.</summary>
    public static JArray Table(IEnumerable<JObject> rows) => new JArray { new JArray(rows ?? Enumerable.Empty<JObject>()) };

    /// <summary>A scalar result: one table, one row {"Value": ...}.</summary>
    public static JArray Value(JToken value) => Table(new[] { new JObject { ["Value"] = value } });

    /// <summary>A recipient a news item can be sent to.</summary>
    private static JObject Recipient(string type, JToken id, JToken name) => new JObject { ["Type"] = type, ["Id"] = id, ["Name"] = name };

    /// <summary>A new row with only the named columns.</summary>
    private static JObject Pick(JObject row, params string[] keys) => new JObject(keys.Select(k => new JProperty(k, row[k])));

    /// <summary>Rows of a table with the Pathway_Id param, if that pathway is the session user's MultiId's.</summary>
    private static IEnumerable<JObject> OfPathway(Call c, string table) =>
        c.T("Pathways").Any(p => Eq(p["Id"], c.P("Pathway_Id")) && (int?)p["MultiId"] == (int?)c.Multi?["MultiId"])
            ? c.Where(table, "Pathway_Id") : Enumerable.Empty<JObject>();

    /// <summary>The Incidents table; a seed row's DaysAgo becomes its incident and create dates, that many days before today.</summary>
    private static List<JObject> Incidents(Call c)
    {
        foreach (var r in c.T("Incidents").Where(r => r["DaysAgo"] != null))
        {
            r["IncidentDate"] = r["CreateDate"] = DateTime.Today.AddDays(-(int)r["DaysAgo"]).ToString("s");
            r.Remove("DaysAgo");
        }
        return c.T("Incidents");
    }

    /// <summary>Adds a row of the named params to a table with the next Id; answers that Id.</summary>
    private static JArray NewRow(Call c, string table, params string[] keys)
    {
        var row = new JObject(keys.Select(k => new JProperty(k, c.P(k))));
        row["Id"] = NewId(c, table, "Id");
        c.T(table).Add(row);
        return Table(new[] { Pick(row, "Id") });
    }

    /// <summary>Rows of a table that belong to the session user's MultiId.</summary>
    private static IEnumerable<JObject> OfMulti(Call c, string table) => c.T(table).Where(r => Eq(r["MultiId"], c.Multi?["MultiId"]));

    /// <summary>A copy of a row without the named columns.</summary>
    private static JObject Without(JObject row, params string[] keys)
    {
        var copy = (JObject)row.DeepClone();
        foreach (var k in keys)
        {
            copy.Remove(k);
        }
        return copy;
    }

    /// <summary>The address GET /files/{container}/{name} serves a stored file at.</summary>
    private static string FileUrl(Call c, string container, string name) => c.Store.BaseUrl + "/files/" + container + "/" + Uri.EscapeDataString(name ?? "");

    /// <summary>A resource's own web address, or its stored file's.</summary>
    private static string ResourceUrl(Call c, JObject r) => ((string)r["FileName"]).StartsWith("http", StringComparison.OrdinalIgnoreCase)
        ? (string)r["FileName"] : FileUrl(c, "resources", r["ResourceId"] + "_" + r["FileName"]);

    /// <summary>A campus {Ref, Value} pair.</summary>
    private static JObject Prop(string reference, JToken value) => new JObject { ["Ref"] = reference, ["Value"] = value };

    /// <summary>A Discover item: a folder (container), a stored file (resourcedownload) or a link (absoluteurl).</summary>
    private static JObject FeedItem(Call c, JObject r)
    {
        var kind = (string)r["Kind"];
        var properties = new JArray();
        if (r["Tag"] != null)
        {
            properties.Add(Prop("tag", r["Tag"]));
        }
        if ((bool?)r["Pinned"] == true)
        {
            properties.Add(Prop("pinned", true));
        }
        if (kind == "resourcedownload")
        {
            properties.Add(Prop("filename", OfMulti(c, "Resources").First(x => Eq(x["ResourceId"], r["ResourceId"]))["FileName"]));
        }
        return new JObject
        {
            ["Id"] = r["Id"],
            ["Media"] = new JArray(),
            ["Content"] = new JArray(Prop("text", r["Name"])),
            ["Properties"] = properties,
            ["Action"] = new JArray(Prop(kind, r["Url"] ?? ""))
        };
    }

    /// <summary>A search result whose action names the kind of object and its id.</summary>
    private static JObject Result(string name, string category, string kind, JToken id) => new JObject
    {
        ["Name"] = name,
        ["Icon"] = null,
        ["Category"] = category,
        ["Action"] = new JArray(new JObject { ["Ref"] = "open", ["Value"] = kind, ["Properties"] = new JArray(Prop("id", id)) })
    };

    /// <summary>A channel of search results.</summary>
    private static JObject Group(string category, IEnumerable<JObject> results) => new JObject { ["Name"] = category, ["Category"] = category, ["Children"] = new JArray(results) };
    /// <summary>The time now as the tables keep it.</summary>
    private static string Now() => DateTime.Now.ToString("s");

    /// <summary>One more than the table's highest value in the column.</summary>
    private static int NewId(Call c, string table, string column) => c.T(table).Select(r => (int?)r[column] ?? 0).DefaultIfEmpty(0).Max() + 1;

    /// <summary>Changes the checklist item AuthorisationAssignId of the user or someone below him.</summary>
    private static JArray SignOff(Call c, Action<JObject> change)
    {
        change(c.T("AuthorisationAssigns").FirstOrDefault(a => Eq(a["AuthorisationAssignId"], c.P("AuthorisationAssignId")) && c.Below((int?)a["MultiUserId"]))
            ?? throw new InvalidOperationException("There is no such checklist item."));
        return Value("Success");
    }

    /// <summary>Signs a checklist item off as the user, or takes the sign-off back; tickAll: with a group's Tick all.</summary>
    private static void Authorise(Call c, JObject a, bool on, bool tickAll)
    {
        a["AuthorisedDate"] = on ? Now() : null;
        a["AuthorisedById"] = on ? c.Me : null;
        a["Authoriser_Full_Name"] = on ? c.Multi["Firstname"] + " " + c.Multi["Surname"] : null;
        a["SignedOffTickAll"] = on && tickAll;
    }

    /// <summary>
    /// Adds a comment by the user to a checklist item of his or someone's below him, or with an Id changes his own;
    /// Archived (1 or true) deletes it. Its Id.
    /// </summary>
    private static int Comment(Call c, int? assignId, string text, int? id)
    {
        if (!c.T("AuthorisationAssigns").Any(a => (int?)a["AuthorisationAssignId"] == assignId && c.Below((int?)a["MultiUserId"])))
        {
            throw new InvalidOperationException("There is no such checklist item.");
        }
        var comment = id == null ? new JObject { ["Id"] = NewId(c, "AuthorisationAssignComments", "Id"), ["AuthorisationAssignId"] = assignId, ["Create_Id"] = c.Me, ["Create_Date"] = Now(), ["Firstname"] = c.Multi["Firstname"], ["Surname"] = c.Multi["Surname"] }
            : c.T("AuthorisationAssignComments").FirstOrDefault(m => (int?)m["Id"] == id && (int?)m["Create_Id"] == c.Me) ?? throw new InvalidOperationException("There is no such comment of yours.");
        comment["Comment"] = text;
        comment["Archived"] = c.Str("Archived") == "1" || string.Equals(c.Str("Archived"), "true", StringComparison.OrdinalIgnoreCase);
        if (id == null)
        {
            c.T("AuthorisationAssignComments").Add(comment);
        }
        return (int)comment["Id"];
    }

    /// <summary>Adds a document row of the user; its DocumentId.</summary>
    private static int Document(Call c, string type, string fileName, JToken itemId)
    {
        int id = NewId(c, "Documents", "DocumentId");
        c.T("Documents").Add(new JObject { ["DocumentId"] = id, ["MultiUserId"] = c.Me, ["DocumentType"] = type, ["FileName"] = fileName, ["ItemId"] = itemId, ["Create_Date"] = Now() });
        return id;
    }

    /// <summary>Adds a generic link made by the user (a document's link takes its file name); its Id.</summary>
    private static int Link(Call c, JObject link)
    {
        link["Id"] = NewId(c, "GenericLinks", "Id");
        link["Create_Id"] = c.Me;
        link["Create_Date"] = Now();
        if ((int?)link["Link_Generic_Configuration_Table_Id"] == 74)
        {
            link["Link_Description"] = c.T("Documents").FirstOrDefault(d => Eq(d["DocumentId"], link["Link_Id"]))?["FileName"];
        }
        c.T("GenericLinks").Add(link);
        return (int)link["Id"];
    }

    /// <summary>Keeps a file (its bytes in base64) in a container, in place of one of the same name; its address.</summary>
    private static string StoreFile(Call c, string container, string name, string data)
    {
        c.T("Files").RemoveAll(f => Eq(f["Container"], container) && Eq(f["Name"], name));
        c.T("Files").Add(new JObject { ["Container"] = container, ["Name"] = name, ["Data"] = data });
        return FileUrl(c, container, name);
    }

    /// <summary>A multi user and everyone below him (ParentMultiUserId chain).</summary>
    private static IEnumerable<JObject> Team(Call c, int? root) => c.Store.Multis.Where(m =>
    {
        for (var u = m; u != null; u = c.Store.Multis.FirstOrDefault(p => Eq(p["MultiUserId"], u["ParentMultiUserId"])))
        {
            if ((int?)u["MultiUserId"] == root)
            {
                return true;
            }
        }
        return false;
    });

    /// <summary>The course statuses (ValidProducts) of the session user's team, one group a person: the user first, then by surname.</summary>
    private static IEnumerable<IGrouping<int?, JObject>> Courses(Call c) => Team(c, c.Me)
        .OrderBy(m => (int?)m["MultiUserId"] != c.Me).ThenBy(m => (string)m["Surname"]).ThenBy(m => (string)m["Firstname"])
        .SelectMany(m => c.T("ValidProducts").Where(v => Eq(v["MultiUserId"], m["MultiUserId"]) && (int?)v["ProductId"] > 0))
        .GroupBy(v => (int?)v["MultiUserId"]);

    /// <summary>The coffee chats the session user asked for or attends.</summary>
    private static IEnumerable<JObject> CoffeeChats(Call c) => OfMulti(c, "CoffeeChats").Where(r => (int?)r["RequesterId"] == c.Me || r["Attendees"].Any(m => (int?)m == c.Me));

    /// <summary>A coffee chat with its people's names, its status (Completed, Upcoming until it starts, then To be completed) and whether the user archived it.</summary>
    private static JObject CoffeeChat(Call c, JObject r)
    {
        string Name(JToken id) => c.Store.Multis.Where(m => Eq(m["MultiUserId"], id)).Select(m => m["Firstname"] + " " + m["Surname"]).FirstOrDefault();
        var status = (bool?)r["Completed"] == true ? "Completed" : DateTime.Parse((string)r["StartTime"]) > DateTime.Now ? "Upcoming" : "To be completed";
        return new JObject
        {
            ["Id"] = r["Id"], ["Topic"] = r["Topic"], ["Colour"] = r["Colour"], ["RequesterName"] = Name(r["RequesterId"]),
            ["Attendees"] = new JArray(r["Attendees"].Select(Name)), ["StartTime"] = r["StartTime"], ["Status"] = status,
            ["ToBeCompleted"] = status == "To be completed", ["Archived"] = r["ArchivedBy"].Any(m => (int?)m == c.Me)
        };
    }

    /// <summary>Whether a checklist item is outstanding: neither authorised nor not applicable.</summary>
    private static bool Outstanding(JObject a) => (string)a["AuthorisedDate"] == null && (int?)a["NA"] != 1;

    /// <summary>A multi user's news feed: the active items of his MultiId sent to everyone, by him or to him.</summary>
    private static IEnumerable<JObject> Feed(Call c, JObject multi) => c.T("News").Where(n => multi != null && (int?)n["Active"] == 1 && Eq(n["MultiId"], multi["MultiId"])
        && ((int?)n["GlobalNews"] == 1 || Eq(n["CreateId"], multi["MultiUserId"]) || n["Recipients"].Any(r => Eq(r, multi["MultiUserId"]))));

    /// <summary>Whether the session user has a row in a table with this column value that passes a test.</summary>
    private static bool Done(Call c, string table, string column, string data, Func<JObject, bool> ok) =>
        c.T(table).Any(v => (int?)v["MultiUserId"] == c.Me && (string)v[column] == data && ok(v));
}
