/*
 * Plain data classes that describe the nested shape of several message documents, grouped first by
 * family (activity, event, interchange) and then by message kind, with no methods or logic of
 * their own. Each kind declares its own root type (Universalactivity, Universalevent or
 * Universalinterchange). From the root, properties lead down through wrapper types such as
 * Activity, Event, Body and Datacontext to leaf types that hold code, name or description strings.
 * Each kind declares its own copies of look-alike types such as Company, Country or Datasource, so
 * same-named types in different kinds are unrelated and cannot be assigned to one another. Nothing
 * is initialised: reference and array properties start null, not empty, and DateTime properties
 * start at default(DateTime).
 */
using System;

namespace Library.Models
{
    /// <summary>
    /// Holds nothing but nested types, so every shape is reached through its full path. For
    /// example, XMLModel.UniversalEvent.ForwardingBooking.Universalevent is a different type from
    /// XMLModel.UniversalInterChange.UniversalEvent.Universalevent even though the innermost names
    /// match.
    /// </summary>
    public class XMLModel
    {
        /// <summary>
        /// Groups three activity kinds. In each, a Universalactivity root holds one Activity, and
        /// the Activity fields differ per kind. CustomerServiceTicket carries the most: branch,
        /// client, department, status, and a DataContext with trigger and company details. Project
        /// and WorkItem only name a data target in their context.
        /// </summary>
        public class UniversalActivity {
            /// <summary>
            /// Ticket-shaped activity: a single client (Client1), a branch and a department at the
            /// activity level, a Status string, customised fields, related items, and the full data
            /// context. Event branch, department and user sit in separate types under DataContext.
            /// </summary>
            public class CustomerServiceTicket {
                /// <summary>
                /// The root keeps _xmlns and _version as plain strings beside the Activity. The
                /// leading underscore is part of the property name, so anything that matches these
                /// properties by name sees the underscore too.
                /// </summary>
                public class Universalactivity {
                    public Activity Activity { get; set; }
                    public string _xmlns { get; set; }
                    public string _version { get; set; }
                }
                /// <summary>
                /// SelectionCriterion1 to SelectionCriterion5 are five separate strings, not a
                /// list. A criterion that is never set stays null, and adding another means adding
                /// a new property.
                /// </summary>
                public class Activity {
                    /// <summary>
                    /// Leaving DataContext null drops the whole trigger, company and recipient
                    /// block. Readers therefore have to check it before going deeper.
                    /// </summary>
                    public Datacontext DataContext { get; set; }
                    public string Summary { get; set; }
                    public Branch Branch { get; set; }
                    public Client1 Client1 { get; set; }
                    public Department Department { get; set; }
                    public string Description { get; set; }
                    public string Location { get; set; }
                    public string SelectionCriterion1 { get; set; }
                    public string SelectionCriterion2 { get; set; }
                    public string SelectionCriterion3 { get; set; }
                    public string SelectionCriterion4 { get; set; }
                    public string SelectionCriterion5 { get; set; }
                    /// <summary>
                    /// Status is free text. Nothing here limits it to a fixed set of values.
                    /// </summary>
                    public string Status { get; set; }
                    /// <summary>
                    /// Both collections are wrapper objects around arrays. Either the wrapper or
                    /// its array can be null, so a reader needs two null checks before it can
                    /// iterate.
                    /// </summary>
                    public Customizedfieldcollection CustomizedFieldCollection { get; set; }
                    public Relateditemscollection RelatedItemsCollection { get; set; }
                }

                /// <summary>
                /// The richest context in this activity family. Besides a single data source, it
                /// carries the company, the event branch, department, type and user, the trigger
                /// details and a recipient role. TriggerCount is a string, so any arithmetic has to
                /// parse it first. TriggerDate is a non-nullable DateTime and reads as
                /// default(DateTime) when never set, which cannot be told apart from a deliberately
                /// set minimum value.
                /// </summary>
                public class Datacontext
                {
                    public Datasourcecollection DataSourceCollection { get; set; }
                    public Actionpurpose ActionPurpose { get; set; }
                    public Company Company { get; set; }
                    public string DataProvider { get; set; }
                    public string EnterpriseID { get; set; }
                    public Eventbranch EventBranch { get; set; }
                    public Eventdepartment EventDepartment { get; set; }
                    public Eventtype EventType { get; set; }
                    public Eventuser EventUser { get; set; }
                    public string ServerID { get; set; }
                    public string TriggerCount { get; set; }
                    public DateTime TriggerDate { get; set; }
                    public string TriggerDescription { get; set; }
                    public string TriggerType { get; set; }
                    public Recipientrolecollection RecipientRoleCollection { get; set; }
                }
                /// <summary>
                /// Despite its name, this collection holds exactly one Datasource rather than an
                /// array. Supporting several sources means changing the property type, as
                /// UniversalShipment's Datasourcecollection does with Datasource[].
                /// </summary>
                public class Datasourcecollection
                {
                    public Datasource DataSource { get; set; }
                }

                /// <summary>
                /// A Type and Key pair of plain strings that points at a source record. Nothing
                /// here checks or links them.
                /// </summary>
                public class Datasource
                {
                    public string Type { get; set; }
                    public string Key { get; set; }

                }
                /// <summary>
                /// A Code and Description pair. Eventtype, Recipientrole and Screeningstatus have
                /// the same shape but are separate types, so values have to be copied field by
                /// field between them.
                /// </summary>
                public class Actionpurpose
                {
                    public string Code { get; set; }
                    public string Description { get; set; }


                }

                /// <summary>
                /// Company nests its own Country object, so reading Company.Country.Code needs a
                /// null check on Company and on Country.
                /// </summary>
                public class Company
                {
                    public string Code { get; set; }
                    public Country Country { get; set; }
                    public string Name { get; set; }

                }

                /// <summary>
                /// This Country is used only by Company. Client1 in this kind uses Country1
                /// instead, a separate class with the same two fields.
                /// </summary>
                public class Country
                {
                    public string Code { get; set; }
                    public string Name { get; set; }

                }

                /// <summary>
                /// EventBranch, EventDepartment and EventUser all have the same Code and Name shape
                /// as Branch and Department below. They are still separate classes tied to their
                /// own properties on Datacontext.
                /// </summary>
                public class Eventbranch
                {
                    public string Code { get; set; }
                    public string Name { get; set; }

                }

                public class Eventdepartment
                {
                    public string Code { get; set; }
                    public string Name { get; set; }

                }

                /// <summary>
                /// Datacontext.EventType uses this Code and Description pair. The string EventType
                /// on the event kinds elsewhere in the file is a different, unrelated member.
                /// </summary>
                public class Eventtype
                {
                    public string Code { get; set; }
                    public string Description { get; set; }

                }

                public class Eventuser
                {
                    public string Code { get; set; }
                    public string Name { get; set; }

                }


                /// <summary>
                /// Like Datasourcecollection, this wrapper holds a single Recipientrole rather than
                /// an array, so only one role can be carried.
                /// </summary>
                public class Recipientrolecollection
                {
                    public Recipientrole RecipientRole { get; set; }
                }

                public class Recipientrole
                {
                    public string Code { get; set; }
                    public string Description { get; set; }

                }

                /// <summary>
                /// The activity-level Branch is independent of Datacontext.EventBranch. Both hold
                /// Code and Name, and either can be set without the other.
                /// </summary>
                public class Branch
                {
                    public string Code { get; set; }
                    public string Name { get; set; }

                }

                /// <summary>
                /// A flat address and contact block. Address lines, city, state, postcode and each
                /// contact channel are separate strings. Only Country, Port and ScreeningStatus are
                /// nested, as Code/Name or Code/Description objects. An unset field is null, not
                /// empty.
                /// </summary>
                public class Client1
                {
                    public string AddressType { get; set; }
                    public string Address1 { get; set; }
                    public string Address2 { get; set; }
                    /// <summary>
                    /// AddressOverride and AddressShortCode are kept as plain strings next to the
                    /// address lines. Nothing here ties them to Address1, Address2 or AddressType.
                    /// </summary>
                    public string AddressOverride { get; set; }
                    public string AddressShortCode { get; set; }
                    public string City { get; set; }
                    public string CompanyName { get; set; }
                    public string Contact { get; set; }
                    public Country1 Country { get; set; }
                    public string Email { get; set; }
                    public string Fax { get; set; }
                    public string Mobile { get; set; }
                    public string OrganizationCode { get; set; }
                    public string Phone { get; set; }
                    public Port Port { get; set; }
                    public string Postcode { get; set; }
                    public Screeningstatus ScreeningStatus { get; set; }
                    public string State { get; set; }

                }

                /// <summary>
                /// Country1 needs its own class name because Country is already declared in this
                /// container for Company. Its fields match Country exactly.
                /// </summary>
                public class Country1
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Port is a Code and Name pair reached only through Client1.Port.
                /// </summary>
                public class Port
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
                /// <summary>
                /// Screeningstatus is a Code and Description pair. Client1 holds one object, not a
                /// history of statuses.
                /// </summary>
                public class Screeningstatus
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Referenced from Activity.Department. It has the same Code and Name shape as
                /// Branch and Eventdepartment but is a separate class.
                /// </summary>
                public class Department
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Holds an array of Key, DataType and Value triples. Every Value is a string
                /// whatever its DataType says, so turning a value into a number or date is up to
                /// whoever reads it. Looking up a field by Key means scanning the array.
                /// </summary>
                public class Customizedfieldcollection
                {
                    public Customizedfield[] CustomizedField { get; set; }

                }

                /// <summary>
                /// Duplicate Keys are not prevented. Two entries with the same Key can both be
                /// present in the array.
                /// </summary>
                public class Customizedfield
                {
                    public string Key { get; set; }
                    public string DataType { get; set; }
                    public string Value { get; set; }
                }
                /// <summary>
                /// The array property is named RelatedItems, in the plural, while the customised
                /// field array is named CustomizedField, in the singular. Any mapping by property
                /// name has to use these exact spellings.
                /// </summary>
                public class Relateditemscollection
                {
                    public Relateditem[] RelatedItems { get; set; }

                }
                /// <summary>
                /// Each related item is an ItemType, JobNumber and Summary string triple. JobNumber
                /// is text, so leading zeros or letters are kept as given.
                /// </summary>
                public class Relateditem
                {
                    public string ItemType { get; set; }
                    public string JobNumber { get; set; }
                    public string Summary { get; set; }
                }
            }
            /// <summary>
            /// Project activity: two client blocks, Client1 and Client2, four selection criteria,
            /// and related items. Compared with the ticket it has no branch, department, location,
            /// status or customised fields. Its DataContext only names a data target type.
            /// </summary>
            public class Project {
                public class Universalactivity
                {
                    public Activity Activity { get; set; }
                    public string _xmlns { get; set; }
                    public string _version { get; set; }
                }
                /// <summary>
                /// Client1 and Client2 are typed with different nested classes, so one cannot
                /// simply be assigned to the other's property.
                /// </summary>
                public class Activity
                {
                    public Datacontext DataContext { get; set; }
                    public string Summary { get; set; }
                    public Client1 Client1 { get; set; }
                    public Client2 Client2 { get; set; }
                    public string Description { get; set; }
                    /// <summary>
                    /// Only four selection criteria here, against five in the ticket and work item
                    /// activities.
                    /// </summary>
                    public string SelectionCriterion1 { get; set; }
                    public string SelectionCriterion2 { get; set; }
                    public string SelectionCriterion3 { get; set; }
                    public string SelectionCriterion4 { get; set; }
                    public Relateditemscollection RelatedItemsCollection { get; set; }
                }

                /// <summary>
                /// The whole context is one data target with a Type. It has no Key, no company and
                /// no trigger fields.
                /// </summary>
                public class Datacontext
                {
                    public Datatargetcollection DataTargetCollection { get; set; }
                }
                /// <summary>
                /// Wraps a single Datatarget rather than an array.
                /// </summary>
                public class Datatargetcollection
                {
                    public Datatarget DataTarget { get; set; }
                }

                /// <summary>
                /// Only a Type string. The event and interchange Datatarget classes add a Key,
                /// which this one does not have.
                /// </summary>
                public class Datatarget
                {
                    public string Type { get; set; }

                }
                /// <summary>
                /// Same fields as the ticket's Client1, but its Country, Port and Screeningstatus
                /// are this container's own classes, not the ticket's Country1.
                /// </summary>
                public class Client1
                {
                    public string AddressType { get; set; }
                    public string Address1 { get; set; }
                    public string Address2 { get; set; }
                    public string AddressOverride { get; set; }
                    public string AddressShortCode { get; set; }
                    public string City { get; set; }
                    public string CompanyName { get; set; }
                    public string Contact { get; set; }
                    public Country Country { get; set; }
                    public string Email { get; set; }
                    public string Fax { get; set; }
                    public string Mobile { get; set; }
                    public string OrganizationCode { get; set; }
                    public string Phone { get; set; }
                    public Port Port { get; set; }
                    public string Postcode { get; set; }
                    public Screeningstatus ScreeningStatus { get; set; }
                    public string State { get; set; }

                }

                /// <summary>
                /// Shared by Client1 only. Client2 uses Country1 below.
                /// </summary>
                public class Country
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                public class Port
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
                public class Screeningstatus
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Field for field the same as Client1, but it points at Country1, Port1 and
                /// Screeningstatus1. Copying a Client1 into a Client2 therefore means rebuilding
                /// each nested object.
                /// </summary>
                public class Client2
                {
                    public string AddressType { get; set; }
                    public string Address1 { get; set; }
                    public string Address2 { get; set; }
                    public string AddressOverride { get; set; }
                    public string AddressShortCode { get; set; }
                    public string City { get; set; }
                    public string CompanyName { get; set; }
                    public string Contact { get; set; }
                    public Country1 Country { get; set; }
                    public string Email { get; set; }
                    public string Fax { get; set; }
                    public string Mobile { get; set; }
                    public string OrganizationCode { get; set; }
                    public string Phone { get; set; }
                    public Port1 Port { get; set; }
                    public string Postcode { get; set; }
                    public Screeningstatus1 ScreeningStatus { get; set; }
                    public string State { get; set; }

                }

                /// <summary>
                /// Country1 exists because Country is already declared in this container for
                /// Client1. It holds the same Code and Name pair.
                /// </summary>
                public class Country1
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Port1 is the Client2 counterpart of Port, with the same Code and Name.
                /// </summary>
                public class Port1
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
                /// <summary>
                /// Screeningstatus1 is the Client2 counterpart of Screeningstatus, with the same
                /// Code and Description.
                /// </summary>
                public class Screeningstatus1
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }
                /// <summary>
                /// An array of related items that may be null when none are given. Its element type
                /// is this container's own Relateditem.
                /// </summary>
                public class Relateditemscollection
                {
                    public Relateditem[] RelatedItems { get; set; }

                }
                /// <summary>
                /// Same ItemType, JobNumber and Summary triple as the other activity kinds,
                /// declared again as a separate class.
                /// </summary>
                public class Relateditem
                {
                    public string ItemType { get; set; }
                    public string JobNumber { get; set; }
                    public string Summary { get; set; }
                }
            }
            /// <summary>
            /// Work item activity: a department, location, five selection criteria, customised
            /// fields and related items. It has no client or branch, and, like Project, its
            /// DataContext only names a target type.
            /// </summary>
            public class WorkItem {
                public class Universalactivity
                {
                    public Activity Activity { get; set; }
                    public string _xmlns { get; set; }
                    public string _version { get; set; }
                }
                /// <summary>
                /// Unlike the ticket Activity, there is no Status here, so a work item's state is
                /// not carried on this shape.
                /// </summary>
                public class Activity
                {
                    public Datacontext DataContext { get; set; }
                    public string Summary { get; set; }
                    public Department Department { get; set; }
                    public string Description { get; set; }
                    public string Location { get; set; }
                    public string SelectionCriterion1 { get; set; }
                    public string SelectionCriterion2 { get; set; }
                    public string SelectionCriterion3 { get; set; }
                    public string SelectionCriterion4 { get; set; }
                    public string SelectionCriterion5 { get; set; }
                    public Customizedfieldcollection CustomizedFieldCollection { get; set; }
                    public Relateditemscollection RelatedItemsCollection { get; set; }
                }

                /// <summary>
                /// Holds only a data target collection, mirroring the Project context.
                /// </summary>
                public class Datacontext
                {
                    public Datatargetcollection DataTargetCollection { get; set; }
                }
                /// <summary>
                /// A single-target wrapper, not an array.
                /// </summary>
                public class Datatargetcollection
                {
                    public Datatarget DataTarget { get; set; }
                }

                /// <summary>
                /// A Type string only, without a Key.
                /// </summary>
                public class Datatarget
                {
                    public string Type { get; set; }

                }

                /// <summary>
                /// Department Code and Name pair for the work item.
                /// </summary>
                public class Department
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Same Key, DataType and Value layout as the ticket's customised fields. All
                /// values are strings and duplicate keys are not prevented.
                /// </summary>
                public class Customizedfieldcollection
                {
                    public Customizedfield[] CustomizedField { get; set; }

                }

                public class Customizedfield
                {
                    public string Key { get; set; }
                    public string DataType { get; set; }
                    public string Value { get; set; }
                }
                /// <summary>
                /// Array of related items that can be null when the message lists none.
                /// </summary>
                public class Relateditemscollection
                {
                    public Relateditem[] RelatedItems { get; set; }

                }
                /// <summary>
                /// ItemType, JobNumber and Summary strings for one related item.
                /// </summary>
                public class Relateditem
                {
                    public string ItemType { get; set; }
                    public string JobNumber { get; set; }
                    public string Summary { get; set; }
                }
            }
        }

        /// <summary>
        /// Groups three event kinds. In each, a Universalevent root holds one Event with EventTime,
        /// EventType, IsEstimate and a ContextCollection. The kinds differ in how much their
        /// Datacontext carries and in whether Context.Type is object or string.
        /// </summary>
        public class UniversalEvent {

            /// <summary>
            /// Consolidation event whose context is just a data target with a Type and Key.
            /// </summary>
            public class ForwardingConsol
            {
                /// <summary>
                /// As in the activity roots, the namespace and version strings use
                /// underscore-prefixed property names beside the Event.
                /// </summary>
                public class Universalevent
                {
                    public Event Event { get; set; }
                    public string _xmlns { get; set; }
                    public string _version { get; set; }
                }
                /// <summary>
                /// IsEstimate is a string, not a bool, so callers compare text instead of testing a
                /// flag. EventTime is a non-nullable DateTime that is default(DateTime) when unset.
                /// </summary>
                public class Event
                {
                    public Datacontext DataContext { get; set; }
                    public DateTime EventTime { get; set; }
                    public string EventType { get; set; }
                    public string IsEstimate { get; set; }
                    public Contextcollection ContextCollection { get; set; }
                }

                /// <summary>
                /// Only the data target is carried here. There are no company or trigger fields.
                /// </summary>
                public class Datacontext
                {
                    public Datatargetcollection DataTargetCollection { get; set; }
                }
                public class Datatargetcollection
                {
                    public Datatarget DataTarget { get; set; }
                }

                /// <summary>
                /// Type and Key together identify the target record. Both are optional strings.
                /// </summary>
                public class Datatarget
                {
                    public string Type { get; set; }
                    public string Key { get; set; }

                }

                /// <summary>
                /// An array of Type and Value pairs. Finding the value for one type means scanning
                /// the array, and several entries may share a type.
                /// </summary>
                public class Contextcollection
                {
                    public Context[] Context { get; set; }

                }
                /// <summary>
                /// Type is declared as object, so it can hold any value, and readers must cast it
                /// or call ToString before comparing. Context in ForwardingBooking and in the
                /// interchange event declares Type as string.
                /// </summary>
                public class Context
                {
                    public object Type { get; set; }
                    public string Value { get; set; }
                }
            }
            /// <summary>
            /// Customs declaration event. Its Datacontext has the same fields as the ticket
            /// activity's context (source, action purpose, company, event branch, department, type
            /// and user, trigger details, recipient role), declared again as separate types.
            /// </summary>
            public class CustomsDeclaration
            {
                public class Universalevent
                {
                    public Event Event { get; set; }
                    public string _xmlns { get; set; }
                    public string _version { get; set; }
                }
                /// <summary>
                /// Same Event layout as the other event kinds. DataContext is the part that
                /// differs.
                /// </summary>
                public class Event
                {
                    public Datacontext DataContext { get; set; }
                    public DateTime EventTime { get; set; }
                    public string EventType { get; set; }
                    public string IsEstimate { get; set; }
                    public Contextcollection ContextCollection { get; set; }
                }

                /// <summary>
                /// TriggerCount is kept as a string and TriggerDate as a non-nullable DateTime,
                /// exactly as in the ticket context. Code shared between the two still has to map
                /// each type separately.
                /// </summary>
                public class Datacontext
                {
                    public Datasourcecollection DataSourceCollection { get; set; }
                    public Actionpurpose ActionPurpose { get; set; }
                    public Company Company { get; set; }
                    public string DataProvider { get; set; }
                    public string EnterpriseID { get; set; }
                    public Eventbranch EventBranch { get; set; }
                    public Eventdepartment EventDepartment { get; set; }
                    public Eventtype EventType { get; set; }
                    public Eventuser EventUser { get; set; }
                    public string ServerID { get; set; }
                    public string TriggerCount { get; set; }
                    public DateTime TriggerDate { get; set; }
                    public string TriggerDescription { get; set; }
                    public string TriggerType { get; set; }
                    public Recipientrolecollection RecipientRoleCollection { get; set; }
                }
                /// <summary>
                /// Holds one data source, not an array.
                /// </summary>
                public class Datasourcecollection
                {
                    public Datasource DataSource { get; set; }
                }

                /// <summary>
                /// A Type and Key pair pointing at the declaration's source record.
                /// </summary>
                public class Datasource
                {
                    public string Type { get; set; }
                    public string Key { get; set; }

                }
                /// <summary>
                /// A Code and Description pair describing the action purpose.
                /// </summary>
                public class Actionpurpose
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Company with a nested Country. Both levels can be null.
                /// </summary>
                public class Company
                {
                    public string Code { get; set; }
                    public Country Country { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Country used only by Company in this kind.
                /// </summary>
                public class Country
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// EventBranch and EventDepartment are both Code and Name pairs, declared as
                /// separate classes.
                /// </summary>
                public class Eventbranch
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
                public class Eventdepartment
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Code and Description for the context's event type, separate from the string
                /// Event.EventType.
                /// </summary>
                public class Eventtype
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Code and Name of the event user.
                /// </summary>
                public class Eventuser
                {
                    public string Code { get; set; }
                    public string Name { get; set; }

                }


                /// <summary>
                /// A single recipient role, not an array.
                /// </summary>
                public class Recipientrolecollection
                {
                    public Recipientrole RecipientRole { get; set; }
                }

                /// <summary>
                /// Code and Description pair for the recipient role.
                /// </summary>
                public class Recipientrole
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Context entries as Type and Value pairs in an array that may be null.
                /// </summary>
                public class Contextcollection
                {
                    public Context[] Context { get; set; }

                }
                /// <summary>
                /// Type is object here as well, so comparisons need a cast or ToString. Value is a
                /// string.
                /// </summary>
                public class Context
                {
                    public object Type { get; set; }
                    public string Value { get; set; }
                }
            }
            /// <summary>
            /// Booking event with the same layout as the consolidation event: a data target with
            /// Type and Key, and a context array.
            /// </summary>
            public class ForwardingBooking
            {
                /// <summary>
                /// Root with underscore-prefixed namespace and version strings around a single
                /// Event.
                /// </summary>
                public class Universalevent
                {
                    public Event Event { get; set; }
                    public string _xmlns { get; set; }
                    public string _version { get; set; }
                }
                /// <summary>
                /// EventTime, EventType and IsEstimate follow the same string and DateTime typing
                /// as the other event kinds.
                /// </summary>
                public class Event
                {
                    public Datacontext DataContext { get; set; }
                    public DateTime EventTime { get; set; }
                    public string EventType { get; set; }
                    public string IsEstimate { get; set; }
                    public Contextcollection ContextCollection { get; set; }
                }

                /// <summary>
                /// Only a data target collection. There are no company or trigger details.
                /// </summary>
                public class Datacontext
                {
                    public Datatargetcollection DataTargetCollection { get; set; }

                }
                public class Datatargetcollection
                {
                    public Datatarget DataTarget { get; set; }
                }

                /// <summary>
                /// Type and Key strings identifying the booking target.
                /// </summary>
                public class Datatarget
                {
                    public string Type { get; set; }
                    public string Key { get; set; }

                }

                /// <summary>
                /// An array of context pairs that can be null when none are sent.
                /// </summary>
                public class Contextcollection
                {
                    public Context[] Context { get; set; }

                }
                /// <summary>
                /// Unlike the consolidation and customs kinds, Type is a string here, so it can be
                /// compared directly without a cast.
                /// </summary>
                public class Context
                {
                    public string Type { get; set; }
                    public string Value { get; set; }
                }
            }
        
        }

        /// <summary>
        /// Groups envelope shapes. Each Universalinterchange root holds a Header with sender and
        /// recipient IDs and a Body that wraps exactly one inner document. The inner document
        /// repeats its own xmlns and version strings. Here these names have no leading underscore.
        /// </summary>
        public class UniversalInterChange {
            /// <summary>
            /// Inside UniversalInterChange the simple name UniversalEvent refers to this nested
            /// class. Elsewhere in XMLModel it refers to the sibling event family, so a partial
            /// path can resolve differently depending on where it is written.
            /// </summary>
            public class UniversalEvent
            {

                /// <summary>
                /// This envelope has xmlns but no version property, while the other four envelopes
                /// in this family have both.
                /// </summary>
                public class Universalinterchange
                {
                    public string xmlns { get; set; }
                    public Header Header { get; set; }
                    public Body Body { get; set; }
                }

                /// <summary>
                /// SenderID and RecipientID are free strings. Nothing here checks them against the
                /// data context's EnterpriseID or ServerID.
                /// </summary>
                public class Header
                {
                    public string SenderID { get; set; }
                    public string RecipientID { get; set; }
                }

                /// <summary>
                /// The body carries exactly one event. Sending several would need an array here.
                /// </summary>
                public class Body
                {
                    public Universalevent UniversalEvent { get; set; }
                }

                /// <summary>
                /// The inner event root keeps its own xmlns and version, separate from the
                /// envelope's.
                /// </summary>
                public class Universalevent
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    public Event Event { get; set; }
                }
                /// <summary>
                /// Adds CreatedTime next to EventTime. Both are non-nullable DateTime values, so an
                /// unset one reads as default(DateTime).
                /// </summary>
                public class Event
                {
                    public Datacontext DataContext { get; set; }
                    public DateTime EventTime { get; set; }
                    public string EventType { get; set; }
                    public DateTime CreatedTime { get; set; }
                    public string IsEstimate { get; set; }
                    public Contextcollection ContextCollection { get; set; }
                }
                /// <summary>
                /// Combines a data target with company, event type and trigger fields. It has no
                /// data source, branch, user or recipient parts, and no TriggerCount.
                /// </summary>
                public class Datacontext
                {
                    public Datatargetcollection DataTargetCollection { get; set; }
                    public Company Company { get; set; }
                    public string DataProvider { get; set; }
                    public string EnterpriseID { get; set; }
                    public Eventtype EventType { get; set; }
                    public string ServerID { get; set; }
                    public DateTime TriggerDate { get; set; }
                    public string TriggerDescription { get; set; }
                    public string TriggerType { get; set; }
                }
                /// <summary>
                /// A single target, not an array.
                /// </summary>
                public class Datatargetcollection
                {
                    public Datatarget DataTarget { get; set; }
                }

                /// <summary>
                /// Type and Key for the target record.
                /// </summary>
                public class Datatarget
                {
                    public string Type { get; set; }
                    public string Key { get; set; }
                }


                /// <summary>
                /// Unlike the other Company classes, this one has no nested Country, only Code and
                /// Name.
                /// </summary>
                public class Company
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Code and Description for the context's event type, separate from the string
                /// Event.EventType.
                /// </summary>
                public class Eventtype
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Context pairs in an array that may be null.
                /// </summary>
                public class Contextcollection
                {
                    public Context[] Context { get; set; }

                }
                /// <summary>
                /// Type is a string here, matching ForwardingBooking rather than the object-typed
                /// event contexts.
                /// </summary>
                public class Context
                {
                    public string Type { get; set; }
                    public string  Value { get; set; }
                }
            }

            /// <summary>
            /// Envelope around a shipment whose only content is its data context. It is the one
            /// shape in the file where the data source collection is an array.
            /// </summary>
            public class UniversalShipment
            {

                /// <summary>
                /// Envelope with both xmlns and version, plus sender and recipient header.
                /// </summary>
                public class Universalinterchange
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    public Header Header { get; set; }
                    public Body Body { get; set; }
                }

                public class Header
                {
                    public string SenderID { get; set; }
                    public string RecipientID { get; set; }
                }

                /// <summary>
                /// Wraps one Universalshipment.
                /// </summary>
                public class Body
                {
                    public Universalshipment UniversalShipment { get; set; }
                }
                /// <summary>
                /// Inner document root with its own namespace and version strings.
                /// </summary>
                public class Universalshipment
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    public Shipment Shipment { get; set; }
                }
                /// <summary>
                /// The shipment carries nothing but its DataContext, so every identifying detail
                /// sits in the context.
                /// </summary>
                public class Shipment
                {
                    public Datacontext DataContext { get; set; }
                }
                /// <summary>
                /// Trigger fields as in the event contexts (TriggerCount as a string, TriggerDate
                /// as a non-nullable DateTime), but without event type or recipient role.
                /// </summary>
                public class Datacontext
                {
                    public Datasourcecollection DataSourceCollection { get; set; }
                    public Company Company { get; set; }
                    public string DataProvider { get; set; }
                    public string EnterpriseID { get; set; }
                    public string ServerID { get; set; }
                    public string TriggerCount { get; set; }
                    public DateTime TriggerDate { get; set; }
                    public string TriggerDescription { get; set; }
                    public string TriggerType { get; set; }
                }
                /// <summary>
                /// DataSource is an array here, so one shipment can list several Type and Key
                /// sources. Every other Datasourcecollection in the file holds a single object, so
                /// code written for those cannot be reused on this one without change.
                /// </summary>
                public class Datasourcecollection
                {
                    public Datasource[] DataSource { get; set; }
                }

                /// <summary>
                /// One Type and Key source entry within the array.
                /// </summary>
                public class Datasource
                {
                    public string Type { get; set; }
                    public string Key { get; set; }

                }
                /// <summary>
                /// Company with a nested Country that may be null.
                /// </summary>
                public class Company
                {
                    public string Code { get; set; }
                    public Country Country { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Country Code and Name used by Company.
                /// </summary>
                public class Country
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
            }

            /// <summary>
            /// Envelope around a transaction whose Transactioninfo only wraps a DataContext.
            /// </summary>
            public class UniversalTransaction
            {

                public class Universalinterchange
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    /// <summary>
                    /// Header and Body follow the same envelope pattern as the shipment.
                    /// </summary>
                    public Header Header { get; set; }
                    public Body Body { get; set; }
                }

                public class Header
                {
                    public string SenderID { get; set; }
                    public string RecipientID { get; set; }
                }

                public class Body
                {
                    public Universaltransaction UniversalTransaction { get; set; }
                }
                /// <summary>
                /// Inner root with namespace, version and the transaction info.
                /// </summary>
                public class Universaltransaction
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    public Transactioninfo TransactionInfo { get; set; }
                }
                /// <summary>
                /// Its only member is the DataContext.
                /// </summary>
                public class Transactioninfo
                {
                    public Datacontext DataContext { get; set; }
                }
                /// <summary>
                /// Source, action purpose, company and identifiers only. There are no trigger or
                /// event fields, unlike the shipment and event contexts.
                /// </summary>
                public class Datacontext
                {
                    public Datasourcecollection DataSourceCollection { get; set; }
                    public Actionpurpose ActionPurpose { get; set; }
                    public Company Company { get; set; }
                    public string DataProvider { get; set; }
                    public string EnterpriseID { get; set; }
                    public string ServerID { get; set; }
                }
                /// <summary>
                /// A single data source, not an array.
                /// </summary>
                public class Datasourcecollection
                {
                    public Datasource DataSource { get; set; }
                }

                /// <summary>
                /// Type and Key naming the transaction's source record.
                /// </summary>
                public class Datasource
                {
                    public string Type { get; set; }
                    public string Key { get; set; }
                }
                /// <summary>
                /// Code and Description of the action purpose.
                /// </summary>
                public class Actionpurpose
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Company with a nested Country, so two null checks are needed to reach its code.
                /// </summary>
                public class Company
                {
                    public string Code { get; set; }
                    public Country Country { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Country Code and Name.
                /// </summary>
                public class Country
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
            }
            /// <summary>
            /// Envelope around a schedule. The schedule's DataContext has the same fields as the
            /// transaction's, declared again as separate classes.
            /// </summary>
            public class UniversalSchedule
            {

                public class Universalinterchange
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    /// <summary>
                    /// Header and Body, as in the other envelopes.
                    /// </summary>
                    public Header Header { get; set; }
                    public Body Body { get; set; }
                }

                public class Header
                {
                    public string SenderID { get; set; }
                    public string RecipientID { get; set; }
                }

                public class Body
                {
                    public Universalschedule UniversalSchedule { get; set; }
                }
                /// <summary>
                /// Inner root with namespace, version and one Schedule.
                /// </summary>
                public class Universalschedule
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    public Schedule Schedule { get; set; }
                }
                /// <summary>
                /// The schedule carries only its DataContext.
                /// </summary>
                public class Schedule
                {
                    public Datacontext DataContext { get; set; }
                }
                /// <summary>
                /// Source, action purpose, company, DataProvider, EnterpriseID and ServerID,
                /// without trigger fields.
                /// </summary>
                public class Datacontext
                {
                    public Datasourcecollection DataSourceCollection { get; set; }
                    public Actionpurpose ActionPurpose { get; set; }
                    public Company Company { get; set; }
                    public string DataProvider { get; set; }
                    public string EnterpriseID { get; set; }
                    public string ServerID { get; set; }
                }
                /// <summary>
                /// Holds one data source.
                /// </summary>
                public class Datasourcecollection
                {
                    public Datasource DataSource { get; set; }
                }

                /// <summary>
                /// Type and Key for the schedule's source record.
                /// </summary>
                public class Datasource
                {
                    public string Type { get; set; }
                    public string Key { get; set; }

                }
                /// <summary>
                /// Code and Description of the action purpose.
                /// </summary>
                public class Actionpurpose
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Company with a nested Country.
                /// </summary>
                public class Company
                {
                    public string Code { get; set; }
                    public Country Country { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Country Code and Name.
                /// </summary>
                public class Country
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
            }
            /// <summary>
            /// Envelope whose Body holds a Native document instead of a universal document. The
            /// Native document's context sits under Header1.nvDataContext rather than directly
            /// under the inner root.
            /// </summary>
            public class NativeXML
            {

                /// <summary>
                /// Envelope with xmlns, version, header and body, like the shipment, transaction
                /// and schedule envelopes.
                /// </summary>
                public class Universalinterchange
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    public Header Header { get; set; }
                    public Body Body { get; set; }
                }
                /// <summary>
                /// Sender and recipient IDs for the envelope.
                /// </summary>
                public class Header
                {
                    public string SenderID { get; set; }
                    public string RecipientID { get; set; }
                }

                /// <summary>
                /// The body property is named Native and holds one Native object.
                /// </summary>
                public class Body
                {
                    public Native Native { get; set; }
                }
                /// <summary>
                /// The property is named Header but typed Header1, a different class from the
                /// envelope Header. The two share a name but not their fields.
                /// </summary>
                public class Native
                {
                    public string xmlns { get; set; }
                    public string version { get; set; }
                    public Header1 Header { get; set; }
                }
                /// <summary>
                /// OwnerCode and EnableCodeMapping are plain strings, so EnableCodeMapping is
                /// compared as text rather than read as a bool. The context property name starts
                /// with lowercase nv and must be matched with that exact spelling.
                /// </summary>
                public class Header1
                {
                    public string OwnerCode { get; set; }
                    public string EnableCodeMapping { get; set; }
                    public NvDatacontext nvDataContext { get; set; }
                }
                /// <summary>
                /// Carries two namespace strings, xmlns and xmlnsnv, plus source, action purpose,
                /// company and identifiers. It has no DataProvider, unlike the transaction and
                /// schedule contexts.
                /// </summary>
                public class NvDatacontext
                {
                    public string xmlns { get; set; }
                    public string xmlnsnv { get; set; }
                    public Datasourcecollection DataSourceCollection { get; set; }
                    public Actionpurpose ActionPurpose { get; set; }
                    public Company Company { get; set; }
                    public string EnterpriseID { get; set; }
                    public string ServerID { get; set; }
                }
                /// <summary>
                /// A single data source rather than an array.
                /// </summary>
                public class Datasourcecollection
                {
                    public Datasource DataSource { get; set; }
                }

                /// <summary>
                /// Type and Key pointing at the native document's source record.
                /// </summary>
                public class Datasource
                {
                    public string Type { get; set; }
                    public string Key { get; set; }

                }

                /// <summary>
                /// Code and Description of the action purpose.
                /// </summary>
                public class Actionpurpose
                {
                    public string Code { get; set; }
                    public string Description { get; set; }
                }

                /// <summary>
                /// Company with a nested Country that may be null.
                /// </summary>
                public class Company
                {
                    public string Code { get; set; }
                    public Country Country { get; set; }
                    public string Name { get; set; }
                }

                /// <summary>
                /// Country Code and Name, the last of the many per-kind copies of this pair in the
                /// file.
                /// </summary>
                public class Country
                {
                    public string Code { get; set; }
                    public string Name { get; set; }
                }
            }

        }
    }
}
