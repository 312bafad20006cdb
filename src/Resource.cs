/*
 * Exposes localized message strings for the MagStripe2 library from the embedded resource set
 * named "Symbol.MagStripe2.Resource". The static ResourceManager property builds the manager once
 * and caches it. Every string property then fetches its key through that cached manager, using the
 * culture held in Culture. Many keys are spelled the same as the Results names and event-error
 * names that PInvokes passes to ResourceManager.GetString, so a wrapped native error code can be
 * turned into text by name.
 */
namespace Symbol.MagStripe2
{
    /// <summary>
    /// Marks every member as non-user code, so the debugger steps over these accessors instead of
    /// stopping inside them.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    internal class Resource
    {
        /// <summary>
        /// Cached manager; it stays null until the ResourceManager getter runs for the first time,
        /// and is reused for every lookup after that.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// Culture used for each lookup; while it is null, ResourceManager.GetString falls back to
        /// the thread's current UI culture.
        /// </summary>
        private static System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// The instance constructor does nothing, because all state and members of this class are
        /// static.
        /// </summary>
        internal Resource()
        {
        }

        /// <summary>
        /// EditorBrowsable Advanced hides this member from default code completion; it is still
        /// fully callable.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Lazy creation without a lock. Concurrent first calls may each build a manager;
                // the last assignment is kept, and all of them read the same resource set.
                if ((ReferenceEquals(resourceMan, null)))
                {
                    // The base name must match the manifest name of the embedded .resources file
                    // in this assembly. If it does not, lookups throw
                    // MissingManifestResourceException on first use rather than here.
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Symbol.MagStripe2.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting this changes the culture for every later string lookup in the class, across all
        /// callers, because the field is static.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // Assigning null restores the default behaviour of using the current UI culture.
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each string property follows this pattern. It calls GetString with a fixed key and
        /// resourceCulture, and returns null if no culture in the fallback chain defines the key.
        /// PInvokes.CreateEvent_W looks up the same "ERROR_CREATEEVENT" key when CreateEvent
        /// returns a zero handle.
        /// </summary>
        internal static string ERROR_CREATEEVENT
        {
            get
            {
                return ResourceManager.GetString("ERROR_CREATEEVENT", resourceCulture);
            }
        }

        /// <summary>
        /// Key used by PInvokes.ResetEvent when EventModify returns 0.
        /// </summary>
        internal static string ERROR_RESETEVENT
        {
            get
            {
                return ResourceManager.GetString("ERROR_RESETEVENT", resourceCulture);
            }
        }

        /// <summary>
        /// Key used by PInvokes.SetEvent when EventModify returns 0.
        /// </summary>
        internal static string ERROR_SETEVENT
        {
            get
            {
                return ResourceManager.GetString("ERROR_SETEVENT", resourceCulture);
            }
        }

        internal static string INVALID_DEVICE
        {
            get
            {
                return ResourceManager.GetString("INVALID_DEVICE", resourceCulture);
            }
        }

        internal static string INVALID_TIMEOUT
        {
            get
            {
                return ResourceManager.GetString("INVALID_TIMEOUT", resourceCulture);
            }
        }

        internal static string INVALIDPARAM
        {
            get
            {
                return ResourceManager.GetString("INVALIDPARAM", resourceCulture);
            }
        }

        /// <summary>
        /// From here on, the MSR_ERR_* keys are spelled like Results members. For example, a
        /// failing MSR_Flush yields rc.ToString() == "MSR_ERR_BUSY" if the native code returns that
        /// value, and that string resolves to this entry.
        /// </summary>
        internal static string MSR_ERR_API_NOTSUPPORTED
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_API_NOTSUPPORTED", resourceCulture);
            }
        }

        internal static string MSR_ERR_BAD_ANS
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_BAD_ANS", resourceCulture);
            }
        }

        internal static string MSR_ERR_BADREAD
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_BADREAD", resourceCulture);
            }
        }

        internal static string MSR_ERR_BATTERYLOW
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_BATTERYLOW", resourceCulture);
            }
        }

        internal static string MSR_ERR_BUFFERED_MODE
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_BUFFERED_MODE", resourceCulture);
            }
        }

        internal static string MSR_ERR_BUSY
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_BUSY", resourceCulture);
            }
        }

        internal static string MSR_ERR_CHECKSUM
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_CHECKSUM", resourceCulture);
            }
        }

        internal static string MSR_ERR_EEPROM
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_EEPROM", resourceCulture);
            }
        }

        internal static string MSR_ERR_GLOBAL
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_GLOBAL", resourceCulture);
            }
        }

        internal static string MSR_ERR_MEMORY
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_MEMORY", resourceCulture);
            }
        }

        internal static string MSR_ERR_NAK
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_NAK", resourceCulture);
            }
        }

        /// <summary>
        /// PInvokes.FindNext treats this code as the end of the enumeration and returns false, so
        /// no message lookup happens on that path.
        /// </summary>
        internal static string MSR_ERR_NODATA
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_NODATA", resourceCulture);
            }
        }

        internal static string MSR_ERR_NOTOPEN
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_NOTOPEN", resourceCulture);
            }
        }

        internal static string MSR_ERR_NULLPOINTER
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_NULLPOINTER", resourceCulture);
            }
        }

        internal static string MSR_ERR_OPENFAILURE
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_OPENFAILURE", resourceCulture);
            }
        }

        internal static string MSR_ERR_OSERROR
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_OSERROR", resourceCulture);
            }
        }

        internal static string MSR_ERR_PARAMETER
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_PARAMETER", resourceCulture);
            }
        }

        internal static string MSR_ERR_PORTEVENT
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_PORTEVENT", resourceCulture);
            }
        }

        internal static string MSR_ERR_POWERDOWN
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_POWERDOWN", resourceCulture);
            }
        }

        internal static string MSR_ERR_RAM
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_RAM", resourceCulture);
            }
        }

        internal static string MSR_ERR_RES
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_RES", resourceCulture);
            }
        }

        internal static string MSR_ERR_ROM
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_ROM", resourceCulture);
            }
        }

        internal static string MSR_ERR_SIZE
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_SIZE", resourceCulture);
            }
        }

        internal static string MSR_ERR_STILLOPEN
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_STILLOPEN", resourceCulture);
            }
        }

        /// <summary>
        /// PInvokes.GetPINBlock returns this code to its caller instead of throwing, so the text is
        /// fetched only where other code formats it.
        /// </summary>
        internal static string MSR_ERR_TIMEOUT
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_TIMEOUT", resourceCulture);
            }
        }

        internal static string MSR_ERR_UNBUFFERED_MODE
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_UNBUFFERED_MODE", resourceCulture);
            }
        }

        internal static string MSR_ERR_WAKEUP
        {
            get
            {
                return ResourceManager.GetString("MSR_ERR_WAKEUP", resourceCulture);
            }
        }

        internal static string MSR_SUCCESS
        {
            get
            {
                return ResourceManager.GetString("MSR_SUCCESS", resourceCulture);
            }
        }

        internal static string MSR3000_ERR_DEVICEREMOVED
        {
            get
            {
                return ResourceManager.GetString("MSR3000_ERR_DEVICEREMOVED", resourceCulture);
            }
        }

        /// <summary>
        /// The remaining keys are not tied to a Results name in the code shown; each is looked up
        /// only by its literal key.
        /// </summary>
        internal static string NEGATIVENUM
        {
            get
            {
                return ResourceManager.GetString("NEGATIVENUM", resourceCulture);
            }
        }

        internal static string NOT_DCR_DEVICE
        {
            get
            {
                return ResourceManager.GetString("NOT_DCR_DEVICE", resourceCulture);
            }
        }

        internal static string NOT_ENABLED
        {
            get
            {
                return ResourceManager.GetString("NOT_ENABLED", resourceCulture);
            }
        }
    }
}
