// PLACEHOLDER, to be removed when the ghost, ranking, replay and upload files (the next race issue)
// join the build: only the members that the race states reach, so that they build before those
// states do. Each of these states opens and does nothing.

