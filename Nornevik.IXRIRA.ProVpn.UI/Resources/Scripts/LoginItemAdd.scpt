-- Adds the application named by the first argument to the user's login items, by its path.
on run argv
	set appName to item 1 of argv
	set appPath to POSIX path of (path to application appName)
	tell application "System Events"
		if not (exists login item appName) then
			make login item at end with properties {name:appName, path:appPath, hidden:false}
		end if
	end tell
end run
